using System;
using System.Threading;
using UnityEngine;

namespace JalveVioHost
{
    /// <summary>
    /// The start: does the engine's part (loads the main scene, runs the loop) until Ctrl-C or
    /// Application.Quit.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CancellationTokenSource stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };
            MainScene.Build();
            Debug.Log("JalveVio started; Ctrl-C stops it.");
            EngineLoop.Run(stop.Token);
        }
    }
}
