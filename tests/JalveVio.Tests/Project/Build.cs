using System;
using System.Collections.Generic;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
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

        public ProjectScene New()
        {
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
            Frames(2);
            return this;
        }

        public T Spawn<T>(T part, Part parent = null, Vector3 pos = default) where T : Part
        {
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = part, parent = parent, isNew = true, localPos = pos, localRot = Quaternion.identity } }, false, part);
            Frames(2);
            return part;
        }

        /// <summary>A servo with a joint under it, and a clip "Wave" (30 fps, 60 frames) keyed at 0 and 30.</summary>
        public ProjectScene Robot()
        {
            New();
            servo = Spawn(new Servo());
            joint = Spawn(new ArticulationJoint(), servo, new Vector3(0, 0.5f, 0));
            BotAnimationClip old = AnimationManager.Instance.selectedAnimationClip;
            AnimationManager.Instance.AddAnimationClip(new BotAnimationClip(30, 60, "Wave"));
            AnimationManager.Instance.DeleteAnimationClip(old);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            Frames(2);
            Key(0.2f, 0.5f);
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(30));
            Frames(3);
            Key(0.8f, 0.9f);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
            Frames(3);
            return this;
        }

        void Key(float servoMove, float jointMove)
        {
            AnimationManager.Instance.HandleKeyframableJog(new MovementDriverTarget(servo.GetAnimatableDriver(), servoMove));
            AnimationManager.Instance.HandleKeyframableJog(new MovementDriverTarget(joint.GetAnimatableDriver(), jointMove));
            Frames(2);
        }

        /// <summary>Answers the next file dialog with the path (empty = Cancel).</summary>
        public static void Answer(string path)
        {
            Console.SetIn(new StringReader(path + "\n"));
        }

        /// <summary>A 0.25 s mono 16-bit WAV.</summary>
        public string Wav(string name)
        {
            string path = scene.PathTo(name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                int samples = 2000;
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples * 2);
                for (int i = 0; i < samples; i++) { w.Write((short)(i % 50 * 400)); }
            }
            return path;
        }

        public void Dispose()
        {
            Console.SetIn(new StreamReader(Console.OpenStandardInput()));
            if (PartDepot.Instance != null)
            {
                StudioSaveLoad.ClearProject();
            }
            scene.Dispose();
        }
    }
}
