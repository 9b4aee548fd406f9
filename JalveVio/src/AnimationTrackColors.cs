/*
 * Picks a primary and secondary color pair for an animation track from its position in its clip's
 * track list, wrapping around the color lists. It walks the tracks before this one and counts one
 * color slot for each, plus an extra slot when a preceding track's animatable is a two-dimensional
 * PoseBlend. Internal Y and Z tracks of a dimensional parent take the parent's slot, shifted by
 * one or two.
 */
using System.Collections.Generic;
using Articulation = JalveVio.Bottango.Articulation;
using UnityEngine;

public class AnimationTrackColors : MonoBehaviour
{
    public struct TrackColors
    {
        public Color primary;
        public Color secondary;

        public TrackColors(Color primary, Color secondary)
        {
            this.primary = primary;
            this.secondary = secondary;
        }
    }

    [SerializeField] private List<Color> primaryColors;
    [SerializeField] private List<Color> secondaryColors;

    public TrackColors GetTrackColorsForTrack(Articulation.BotAnimationTrack track)
    {
        int index = 0;
        int trackIndex;
        // Child tracks of a dimensional track are placed by their parent's position, so all of
        // that parent's axes get neighbouring colors.
        if (track is Articulation.MovementAnimationTrack && (track as Articulation.MovementAnimationTrack).parentDimensionalTrack != null)
        {
            trackIndex = track.parentClip.animationTracks.IndexOf((track as Articulation.MovementAnimationTrack).parentDimensionalTrack);
        }
        else
        {
            trackIndex = track.parentClip.animationTracks.IndexOf(track);
        }

        // With 4 colors and trackIndex 5 and no PoseBlends, index goes 1, 2, 3, then 4 wraps to 0,
        // then 1, so the track gets color 1.
        for (int i = 0; i < trackIndex; i++)
        {
            index++;

            if (track.animatable != null
                && track.parentClip.animationTracks[i].animatable is PoseBlend
                && (track.parentClip.animationTracks[i].animatable as PoseBlend).blendDimensions == PoseBlend.BlendDimensions.TwoDimension)
            {
                index++;
            }

            if (index >= primaryColors.Count)
            {
                index = 0;
            }
        }

        if (track is Articulation.MovementAnimationTrack && (track as Articulation.MovementAnimationTrack).parentDimensionalTrack != null)
        {
            // The Y track takes the parent's slot plus one and the Z track takes it plus two, and
            // each step wraps separately.
            if ((track as Articulation.MovementAnimationTrack).parentDimensionalTrack.internalTrackY != null
                && (track as Articulation.MovementAnimationTrack).parentDimensionalTrack.internalTrackY == track)
            {
                index++;
                if (index >= primaryColors.Count)
                {
                    index = 0;
                }
            }
            else if ((track as Articulation.MovementAnimationTrack).parentDimensionalTrack.internalTrackZ != null
                && (track as Articulation.MovementAnimationTrack).parentDimensionalTrack.internalTrackZ == track)
            {
                index++;
                if (index >= primaryColors.Count)
                {
                    index = 0;
                }

                index++;
                if (index >= primaryColors.Count)
                {
                    index = 0;
                }
            }
        }


        // secondaryColors is read at the same index but only primaryColors.Count is used for
        // wrapping, so secondaryColors needs at least as many entries.
        if (index >= primaryColors.Count)
        {
            index = 0;
        }

        return new TrackColors(primaryColors[index], secondaryColors[index]);
    }

}
