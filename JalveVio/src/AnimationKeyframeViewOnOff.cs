/*
 * Adds an on/off tint to the base track coloring: each onOffImages entry gets onColor or offColor
 * depending on the keyframe's on flag. It recolors on a keyframes-changed event only when that
 * event lists this keyframe.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class AnimationKeyframeViewOnOff : AnimationKeyframeView
{
    [SerializeField] private List<Image> onOffImages;

    /// <summary>
    /// Both colors default to black, so on and off look the same unless they are set in the
    /// inspector.
    /// </summary>
    [SerializeField] private Color onColor = Color.black;
    [SerializeField] private Color offColor = Color.black;

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_AnimationKeyframesChanged keyframesChangedEvent)
        {
            if (keyframesChangedEvent.keyframes.Contains(keyframe))
            {
                UpdateColor();
            }
        }
    }

    public override void UpdateColor()
    {
        base.UpdateColor();
        foreach (var image in onOffImages)
        {
            image.color = (keyframe as OnOffKeyframe).on ? onColor : offColor;
        }
    }
}
