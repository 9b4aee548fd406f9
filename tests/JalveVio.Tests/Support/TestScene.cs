using System;
using System.IO;
using JalveVioHost;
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

        public void Dispose()
        {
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
