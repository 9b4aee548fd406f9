/*
 * Labels a track whose animatable is gone, using its cached name plus " (missing)", or "Missing
 * Target" when no name was cached, and hides the expand icon.
 */
using TMPro;
using UnityEngine;

public class AnimationTrackCellEmpty : AnimationTrackCell
{
    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        if (animationTrack.cachedAnimatableName != null && animationTrack.cachedAnimatableName != string.Empty)
        {
            trackName.text = animationTrack.cachedAnimatableName + " (missing)";
        }
        else
        {
            trackName.text = "Missing Target";

        }
        expandImageGO.SetActive(false);
    }
}
