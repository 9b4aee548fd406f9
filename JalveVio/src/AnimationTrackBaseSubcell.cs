using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using DG.Tweening;
using Crosstales.FB.Util;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.UI;

/// <summary>
/// Base type that lets subcells be collected and iterated as one type.
/// </summary>
public class AnimationTrackBaseSubcell : MonoBehaviour
{
	// Empty class for polymorphism in the animation track cell GO iteration
}
