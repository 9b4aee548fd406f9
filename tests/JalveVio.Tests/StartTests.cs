using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVioHost;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        class Recorder : IEventResponder
        {
            public readonly List<BaseEvent> events = new List<BaseEvent>();
            public void HandleEvent(BaseEvent baseEvent)
            {
                events.Add(baseEvent);
            }
        }

        [Fact]
        public void SceneSendsStartEventsOnFirstLateUpdate()
        {
            EngineLoop.Reset();
            MainScene.Build();
            Recorder recorder = new Recorder();
            EventsManager.Instance.RegisterResponder(recorder);
            Assert.Empty(recorder.events);
            EngineLoop.RunFrame();
            Assert.IsType<UIEvent_AppStart>(recorder.events[0]);
            Assert.IsType<UIEvent_AppInitialConfig>(recorder.events[1]);
            EngineLoop.RunFrame();
            Assert.Equal(2, recorder.events.Count);
        }
    }
}
