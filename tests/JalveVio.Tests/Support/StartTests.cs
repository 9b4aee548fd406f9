using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using Xunit;

namespace JalveVio.Tests
{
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
            using TestScene scene = new TestScene();
            Recorder recorder = new Recorder();
            EventsManager.Instance.RegisterResponder(recorder);
            Assert.DoesNotContain(recorder.events, e => e is UIEvent_AppStart);
            scene.Frames(2);
            int start = recorder.events.FindIndex(e => e is UIEvent_AppStart);
            int config = recorder.events.FindIndex(e => e is UIEvent_AppInitialConfig);
            Assert.True(start >= 0 && config > start);
            Assert.Single(recorder.events, e => e is UIEvent_AppStart);
        }
    }
}
