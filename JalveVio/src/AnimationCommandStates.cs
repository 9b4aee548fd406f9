/*
 * Undo and redo records for animation edits: each object captures the state before and after one
 * edit to tracks or keyframes. Apply performs the edit again and Revert restores the earlier
 * state, through AnimationManager or the tracks and keyframes themselves. AnimationCommandState
 * supplies defaults (Animate domain, counts toward save state, never equivalent) that the
 * subclasses override. Keyframe add and remove records also carry KeyframeInsertionNeighbor
 * snapshots of neighbouring keyframes whose tangents changed, so Apply sets those neighbours to
 * their new tangents and Revert to their old ones. Every keyframe record here sets the animation
 * player's shouldJogToCurrent flag after changing keyframes.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using BotTangoSerial;
using UnityEngine;

public class AnimationCommandState : ICommandState
{
    public virtual void Apply() { }

    public virtual CommandStateDomain GetDomain() { return CommandStateDomain.Animate; }

    public virtual string GetName() { return "Base animation command state"; }

    /// <summary>
    /// Defaults to false; subclasses return true when their captured before and after states show
    /// no change, such as an empty removal.
    /// </summary>
    public virtual bool IsEquivilent() { return false; }

    public virtual void Revert() { }

    /// <summary>
    /// No subclass shown overrides this, so every record here reports true.
    /// </summary>
    public virtual bool EffectsSaveState() { return true; }
}

public class AnimationTrackAddedCommandState : AnimationCommandState
{
    public BotAnimationTrack track;

    public AnimationTrackAddedCommandState(BotAnimationTrack track)
    {
        this.track = track;
    }

    public override void Apply()
    {
        AnimationManager.Instance.AddTrack(track);
    }

    /// <summary>
    /// RemoveTracks takes a list, so the single added track is wrapped in a one-item list to undo
    /// the add.
    /// </summary>
    public override void Revert()
    {
        AnimationManager.Instance.RemoveTracks(new List<BotAnimationTrack>() { track });
    }

    public override string GetName()
    {
        return "Animation Track Added";
    }
}

public class AnimationTracksRemovedCommandState : AnimationCommandState
{
    /// <summary>
    /// Maps each removed track to the index it held, so Revert can put it back at that position
    /// after re-adding it.
    /// </summary>
    public Dictionary<BotAnimationTrack, int> tracksAndIndexes = new Dictionary<BotAnimationTrack, int>();

    public AnimationTracksRemovedCommandState(Dictionary<BotAnimationTrack, int> tracksAndIndexes)
    {
        this.tracksAndIndexes = tracksAndIndexes;
    }

    public override void Apply()
    {
        // The keys are copied into a list because RemoveTracks takes a list.
        List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
        foreach (var track in tracksAndIndexes.Keys)
        {
            tracks.Add(track);
        }
        AnimationManager.Instance.RemoveTracks(tracks);
    }

    public override void Revert()
    {
        // Tracks are re-added first and only then moved to their recorded indexes, so the reorder
        // works on a track list that contains them again.
        foreach (var track in tracksAndIndexes.Keys)
        {
            AnimationManager.Instance.AddTrack(track);
        }
        // Reordering goes through selectedAnimationClip, so this relies on that clip still being
        // the one the tracks were removed from.
        AnimationManager.Instance.selectedAnimationClip.ChangeTrackIndexes(tracksAndIndexes);
    }

    public override string GetName()
    {
        return "Animation Tracks Removed";
    }

    public override bool IsEquivilent()
    {
        // A removal that removed no tracks counts as equivalent to doing nothing.
        return tracksAndIndexes.Count == 0;
    }
}

/// <summary>
/// Snapshot of one neighbouring keyframe's in and out tangents around an insertion or removal; the
/// constructor records the old tangents and Capture must be called after the edit to record the new
/// ones, otherwise SetToNew has nothing recorded to apply.
/// </summary>
public class KeyframeInsertionNeighbor
{
    public MovementKeyframe keyframe;
    public Point oldInTangent;
    public Point newIntangent;
    public Point oldOuttangent;
    public Point newOuttangent;

    public void SetToOld()
    {
        keyframe.InTangent = new Point(oldInTangent.X,oldInTangent.Y);
        keyframe.OutTangent = new Point(oldOuttangent.X, oldOuttangent.Y);

        // Recaches the auto-bezier X after the tangents are restored, so the cached value matches
        // the tangents now set.
        keyframe.CacheDesiredXForAutoBezier();
    }

    public void SetToNew()
    {
        keyframe.InTangent = new Point(newIntangent.X, newIntangent.Y);
        keyframe.OutTangent = new Point(newOuttangent.X, newOuttangent.Y);

        keyframe.CacheDesiredXForAutoBezier();
    }

    public KeyframeInsertionNeighbor(MovementKeyframe keyframe)
    {
        this.keyframe = keyframe;
        // Coordinates are copied into fresh Points so the snapshot does not share Point objects
        // with the keyframe.
        oldInTangent = new Point(keyframe.InTangent.X, keyframe.InTangent.Y);
        oldOuttangent = new Point(keyframe.OutTangent.X, keyframe.OutTangent.Y);
    }

    public void Capture()
    {
        newIntangent = new Point(keyframe.InTangent.X, keyframe.InTangent.Y);
        newOuttangent = new Point(keyframe.OutTangent.X, keyframe.OutTangent.Y);
    }
}

public class KeyframesAddedCommandState : AnimationCommandState
{
    /// <summary>
    /// Keyframes to add, grouped by the track they belong to.
    /// </summary>
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes;
    public List<KeyframeInsertionNeighbor> affectedNeighbors;

    public KeyframesAddedCommandState(Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes, List<KeyframeInsertionNeighbor> autoBezAffectedNeighbors) 
    {
        this.tracksToKeyframes = tracksToKeyframes;
        this.affectedNeighbors = autoBezAffectedNeighbors;
    }


    public override void Apply()
    {
        foreach (var track in tracksToKeyframes.Keys)
        {
            // Auto-X recaching is suppressed only while the keyframes are inserted; the
            // neighbours' recorded tangents are set just after, and each SetToNew recaches itself.
            track.supressRecacheAutoX = true;
            track.AddKeyframes(tracksToKeyframes[track]);
            track.supressRecacheAutoX = false;
        }

        foreach (KeyframeInsertionNeighbor affectedNeighbor in affectedNeighbors)
        {
            affectedNeighbor.SetToNew();
        }

        // Sets the player's jog-to-current flag after keyframes change; the remove, handle type
        // and edit records do the same.
        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override void Revert()
    {
        foreach (var track in tracksToKeyframes.Keys)
        {
            // Undo removes the same keyframe objects that Apply added, then puts the neighbours
            // back to their old tangents.
            track.RemoveKeyframes(tracksToKeyframes[track]);
        }
        foreach(KeyframeInsertionNeighbor affectedNeighbor in affectedNeighbors)
        {
            affectedNeighbor.SetToOld();
        }
        
        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override string GetName()
    {
        return "Keyframes Added";
    }
}

public class KeyframesRemovedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes;
    public List<KeyframeInsertionNeighbor> autoBezAffectedNeighbors;

    public KeyframesRemovedCommandState(Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes, List<KeyframeInsertionNeighbor> autoBezAffectedNeighbors)
    {
        this.tracksToKeyframes = tracksToKeyframes;
        this.autoBezAffectedNeighbors = autoBezAffectedNeighbors;
    }

    public override void Apply()
    {
        foreach (var track in tracksToKeyframes.Keys)
        {
            // Apply removes the keyframes first and then sets the neighbours to the tangents
            // recorded after the removal.
            track.RemoveKeyframes(tracksToKeyframes[track]);
        }

        foreach (KeyframeInsertionNeighbor affectedNeighbor in autoBezAffectedNeighbors)
        {
            affectedNeighbor.SetToNew();
        }

        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override void Revert()
    {
        List<ISelectable> selectables = new List<ISelectable>();

        foreach (var track in tracksToKeyframes.Keys)
        {
            
            // Re-adding is wrapped in the suppression flag like KeyframesAddedCommandState.Apply,
            // and the restored keyframes are collected as they are re-added.
            track.supressRecacheAutoX = true;
            track.AddKeyframes(tracksToKeyframes[track]);
            track.supressRecacheAutoX = false;
            foreach (BotKeyframe keyframe in tracksToKeyframes[track])
            {
                selectables.Add(keyframe);
            }
        }

        foreach(KeyframeInsertionNeighbor affectedNeighbor in autoBezAffectedNeighbors)
        {
            affectedNeighbor.SetToOld();
        }

        // After undo the restored keyframes become the keyframe selection, replacing whatever was
        // selected before.
        StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(selectables);

        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override string GetName()
    {
        return "Keyframes Removed";
    }
}

public class KeyframeHandleTypeChangedCommandState : AnimationCommandState
{
    public List<MovementKeyframe> keyframes;
    public Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType> oldHandleTypes;
    private MovementKeyframe.KeyframeHandleType newHandleType;
    /// <summary>
    /// Per keyframe, item 0 is the in tangent and item 1 the out tangent; every keyframe in
    /// keyframes must be a key here, in newTangents and in oldHandleTypes, or the dictionary
    /// lookups throw.
    /// </summary>
    public Dictionary<MovementKeyframe, List<Point>> oldTangents;
    public Dictionary<MovementKeyframe, List<Point>> newTangents;

    public KeyframeHandleTypeChangedCommandState(List<MovementKeyframe> keyframes, Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType> oldHandleTypes, MovementKeyframe.KeyframeHandleType newHandleType, 
        Dictionary<MovementKeyframe, List<Point>> oldTangents, Dictionary<MovementKeyframe, List<Point>> newTangents)
    {
        this.keyframes = keyframes;
        this.oldHandleTypes = oldHandleTypes;
        this.newHandleType = newHandleType;
        this.oldTangents = oldTangents;
        this.newTangents = newTangents;
    }

    public override void Apply()
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            // Handle type is set before the tangents, so the stored tangents are the final values
            // for the new type.
            keyframe.HandleType = newHandleType;
            keyframe.InTangent = newTangents[keyframe][0];
            keyframe.OutTangent = newTangents[keyframe][1];
        }

        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override void Revert()
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            keyframe.HandleType = oldHandleTypes[keyframe];
            keyframe.InTangent = oldTangents[keyframe][0];
            keyframe.OutTangent = oldTangents[keyframe][1];
        }

        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override string GetName()
    {
        return "Keyframe Handle Type";
    }

    /// <summary>
    /// Equivalent only when every keyframe already had the new handle type; tangents are not
    /// compared, and an empty list returns true.
    /// </summary>
    public override bool IsEquivilent()
    {
        foreach (MovementKeyframe keyframe in keyframes)
        {
            if (oldHandleTypes[keyframe] != newHandleType)
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>
/// Base for single-keyframe edit records, holding the frame before and after the edit; Recapture
/// records the keyframe's current state as the new state.
/// </summary>
public abstract class KeyframeEditedCommandState : AnimationCommandState
{
    public int newFrame;
    public int oldFrame;
    public virtual bool KeyframeFrameChanged()
    {
        return newFrame != oldFrame;
    }

    /// <summary>
    /// Returns null by default; MovementKeyframeEditedCommandState returns its keyframe.
    /// </summary>
    public virtual BotKeyframe GetKeyframe() { return null; }

    public abstract void Recapture();
}

public class MovementKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public MovementKeyframe keyframe;
    public Point newIntangent, oldIntangent;
    public Point newOuttangent, oldOuttangent;
    public float newMovement, oldMovement;

    public MovementKeyframeEditedCommandState(MovementKeyframe keyframe)
    {
        SetKeyframe(keyframe);
    }

    /// <summary>
    /// Both old and new snapshots start at the keyframe's current values, so the record is
    /// equivalent until Recapture is called after the edit.
    /// </summary>
    public void SetKeyframe(MovementKeyframe keyframe)
    {
        this.keyframe = keyframe;
        newIntangent = new Point(keyframe.InTangent.X, keyframe.InTangent.Y);
        oldIntangent = new Point(keyframe.InTangent.X, keyframe.InTangent.Y);
        newOuttangent = new Point(keyframe.OutTangent.X, keyframe.OutTangent.Y);
        oldOuttangent = new Point(keyframe.OutTangent.X, keyframe.OutTangent.Y);
        newMovement = keyframe.Movement;
        oldMovement = keyframe.Movement;
        newFrame = keyframe.Frame;
        oldFrame = keyframe.Frame;
    }

    public override void Recapture()
    {
        // Only the new values are refreshed; the old values keep what SetKeyframe recorded.
        newIntangent = new Point(keyframe.InTangent.X, keyframe.InTangent.Y);
        newOuttangent = new Point(keyframe.OutTangent.X, keyframe.OutTangent.Y);
        newMovement = keyframe.Movement;
        newFrame = keyframe.Frame;
    }

    public override void Apply()
    {
        keyframe.Frame = newFrame;
        keyframe.InTangent = new Point(newIntangent.X, newIntangent.Y);
        keyframe.OutTangent = new Point(newOuttangent.X, newOuttangent.Y);
        keyframe.Movement = newMovement;
        // Changing Frame can move the keyframe past its neighbours, so the track is re-sorted to
        // keep keyframes in order.
        keyframe.animationTrack.SortKeyframes();

        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override void Revert()
    {
        keyframe.Frame = oldFrame;
        keyframe.InTangent = new Point(oldIntangent.X, oldIntangent.Y);
        keyframe.OutTangent = new Point(oldOuttangent.X, oldOuttangent.Y);
        keyframe.Movement = oldMovement;
        keyframe.animationTrack.SortKeyframes();

        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override string GetName()
    {
        return "Keyframe Modified";
    }

    /// <summary>
    /// A record without a keyframe counts as equivalent; otherwise every field is compared exactly,
    /// so movement 0.5 against 0.5000001 counts as a change.
    /// </summary>
    public override bool IsEquivilent()
    {
        if (keyframe == null)
        {
            return true;
        }
        if (newIntangent.X != oldIntangent.X)
        {
            return false;
        }
        if (newIntangent.Y != oldIntangent.Y)
        {
            return false;
        }
        if (newOuttangent.X != oldOuttangent.X)
        {
            return false;
        }
        if (newOuttangent.Y != oldOuttangent.Y)
        {
            return false;
        }
        if (newMovement != oldMovement)
        {
            return false;
        }
        if (newFrame != oldFrame)
        {
            return false;
        }
        return true;
    }

    public override BotKeyframe GetKeyframe()
    {
        return keyframe;
    }
}
