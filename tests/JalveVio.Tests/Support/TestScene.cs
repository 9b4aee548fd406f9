using System;
using System.Collections.Generic;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVioHost;
using RTG;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalveVio.Tests
{
    /// <summary>
    /// A fresh main scene, as the host builds it, with PlayerPrefs and saved data in a temporary
    /// folder that is removed afterwards.
    /// </summary>
    public class TestScene : IDisposable
    {
        static readonly TextReader stdin = Console.In;
        public readonly string folder;
        public readonly GameObject root;

        /// <param name="start">Runs the first frame and accepts the EULA as the user does.</param>
        public TestScene(bool start = true)
        {
            EngineLoop.Reset();
            folder = Path.Combine(Path.GetTempPath(), "jalvevio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable(Application.DataPathVariable, folder);
            root = MainScene.Build();
            if (start)
            {
                Frames(1);
                EULAMenu eula = (EULAMenu)root.GetComponentInChildren<MenuSpawner_EULA>().GetClone();
                eula.HandleView();
                eula.HandleToggleClick(true);
                eula.HandleClickYesView();
                Frames(1);
            }
        }

        /// <summary>Runs frames, each of the given length in seconds.</summary>
        public void Frames(int count = 1, float deltaTime = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame(deltaTime);
            }
        }

        /// <summary>Runs frames until the condition holds; false if it does not within the time.</summary>
        public bool FramesUntil(Func<bool> condition, float seconds = 10f)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                EngineLoop.RunFrame(0.02f);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        public string PathTo(string name)
        {
            return Path.Combine(folder, name);
        }

        public void NewProject()
        {
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
            Frames(2);
        }

        /// <summary>Makes the part as the create cells do (it becomes selected).</summary>
        public T Spawn<T>(T part, Part parent = null, Vector3 pos = default) where T : Part
        {
            PartSpawnArguments args = new PartSpawnArguments { part = part, parent = parent, isNew = true, localPos = pos, localRot = Quaternion.identity };
            PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { args }, false, part);
            Frames(1);
            return part;
        }

        /// <summary>Focuses the field, types the text over frames and leaves it, as the user does.</summary>
        public void Type(TMP_InputField field, string text)
        {
            field.ActivateInputField();
            Frames(1);
            field.text = text;
            Frames(2);
            field.DeactivateInputField();
            Frames(1);
        }

        /// <summary>Writes a mono 16-bit PCM WAV of the given length in the folder.</summary>
        public string Wav(string name, float seconds)
        {
            const int rate = 8000;
            string path = PathTo(name);
            int samples = (int)(seconds * rate);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    w.Write((short)(Math.Sin(i * 0.1) * 8000));
                }
            }
            return path;
        }

        /// <summary>Answers the next file dialog with the path, as the user typing it (empty = Cancel).</summary>
        public static void Answer(string path)
        {
            Console.SetIn(new StringReader(path + "\n"));
        }

        /// <summary>The movement the motor, joint or event is posed at now.</summary>
        public static float Movement(IAnimatable a)
        {
            return ((MovementDriverTarget)a.GetAnimatableDriver().GetCurrentTarget()).targetMovement;
        }

        /// <summary>The enabled gizmo with a behaviour of the type that matches.</summary>
        public static Gizmo GizmoOf<T>(Func<T, bool> match) where T : GizmoBehaviour
        {
            foreach (Gizmo g in RTGizmosEngine.Get.Gizmos)
            {
                T b = g.GetFirstBehaviourOfType<T>();
                if (g.IsEnabled && b != null && match(b))
                {
                    return g;
                }
            }
            return null;
        }

        public void Dispose()
        {
            Console.SetIn(stdin);
            EngineLoop.Reset();
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
