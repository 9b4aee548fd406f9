/*
 * Builds a small animated servo rig for project tests by calling the app's own managers and events
 * instead of loading a file. ProjectScene owns a TestScene, and Frames forwards to it so queued
 * work runs between steps. Robot spawns a servo with a joint under it, swaps the selected clip for
 * "Wave", keys both parts at playtime 0 and 30 in Animate mode, and then returns to Configure
 * mode.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>Makes project content through the app's own calls; clears the static open path on dispose.</summary>
    class ProjectScene : IDisposable
    {
        public readonly TestScene scene = new TestScene();
        public Servo servo;
        public ArticulationJoint joint;

        public void Frames(int n = 1) { scene.Frames(n); }

        /// <summary>A servo with a joint under it, and a clip "Wave" (30 fps, 60 frames) keyed at 0 and 30.</summary>
        public ProjectScene Robot()
        {
            scene.NewProject();
            servo = scene.Spawn(new Servo());
            joint = scene.Spawn(new ArticulationJoint(), servo, new Vector3(0, 0.5f, 0));
            // The clip selected before "Wave" is added is captured here so that it can be deleted
            // once the new clip exists.
            BotAnimationClip old = AnimationManager.Instance.selectedAnimationClip;
            AnimationManager.Instance.AddAnimationClip(new BotAnimationClip(30, 60, "Wave"));
            AnimationManager.Instance.DeleteAnimationClip(old);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            Frames(2);
            Key(0.2f, 0.5f);
            // The playtime move runs between the two Key calls, so the second pair of keys lands
            // at frame 30 and the first pair stays at frame 0.
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(30));
            Frames(3);
            Key(0.8f, 0.9f);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
            Frames(3);
            return this;
        }

        /// <summary>
        /// Jogs each part's animatable driver to the given movement, then runs frames so the jogs
        /// turn into keyframes at the current playtime.
        /// </summary>
        void Key(float servoMove, float jointMove)
        {
            AnimationManager.Instance.HandleKeyframableJog(new MovementDriverTarget(servo.GetAnimatableDriver(), servoMove));
            AnimationManager.Instance.HandleKeyframableJog(new MovementDriverTarget(joint.GetAnimatableDriver(), jointMove));
            Frames(2);
        }

        public void Dispose()
        {
            // The project is cleared only while the part depot instance still exists, and this
            // happens before the scene is disposed.
            if (PartDepot.Instance != null)
            {
                StudioSaveLoad.ClearProject();
            }
            scene.Dispose();
        }
    }
}
