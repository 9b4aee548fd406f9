/*
 * Stores a keyframe and an in-tangent flag; its per-frame Update is empty and does nothing.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class AnimationKeyframeHandleView : MonoBehaviour
{
    public BotKeyframe botKeyframe;
    public bool inTangent;

    private void Update()
    {
    }



}
