using System;
using System.Threading;
using UnityEngine;

namespace JalveVioHost
{
    /// <summary>
    /// The start: does the engine's part (loads the main scene, runs the loop) until Ctrl-C or
    /// Application.Quit ends it; Ctrl-C quits as the engine does.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Quit();
            };
            MainScene.Build();
            Debug.Log("JalveVio started; Ctrl-C stops it.");
            EngineLoop.Run(CancellationToken.None);
        }

        /// <summary>Ctrl-C: Application.Quit (with its wantsToQuit handlers) on the loop's thread, which ends the loop.</summary>
        public static void Quit()
        {
            EngineLoop.Post(() => Application.Quit());
        }
    }
}
