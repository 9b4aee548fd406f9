/*
 * An abstract BotAnimationTrack subtype that declares no members of its own.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public abstract class CurvedAnimationTrack : BotAnimationTrack
{
}
