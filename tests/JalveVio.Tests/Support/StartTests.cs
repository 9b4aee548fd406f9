/*
 * Starts a scene with start: false, so the test sees the very first frames: the start event and
 * then the initial config event, with the start event sent only once. It then checks that ticking
 * the EULA toggle alone closes the menu without storing an agreed version, while viewing, ticking
 * and confirming stores the current version key.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartSendsStartEventsOnceAndShowsTheEULAUntilAccepted()
        {
            using TestScene scene = new TestScene(start: false);
            EventLog recorder = new EventLog();
            scene.Frames(2);
            int start = recorder.events.FindIndex(e => e is UIEvent_AppStart);
            int config = recorder.events.FindIndex(e => e is UIEvent_AppInitialConfig);
            Assert.True(start >= 0 && config > start);
            Assert.Single(recorder.events, e => e is UIEvent_AppStart);

            MenuSpawner_EULA spawner = scene.root.GetComponentInChildren<MenuSpawner_EULA>();
            EULAMenu eula = (EULAMenu)spawner.GetClone();
            // The toggle is ticked without viewing the EULA; the menu still closes, but the stored
            // agreed version stays empty.
            eula.HandleToggleClick(true);
            scene.Frames(1);
            Assert.False(spawner.IsShown);
            Assert.Equal(string.Empty, PlayerPrefs.GetString(EULAMenu.EULA_VERSION_AGREED));

            // The EULA is shown again through its event, and the clone is fetched again for the
            // reopened menu.
            EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ShowEULA());
            eula = (EULAMenu)spawner.GetClone();
            eula.HandleView();
            eula.HandleToggleClick(true);
            eula.HandleClickYesView();
            scene.Frames(1);
            Assert.False(spawner.IsShown);
            Assert.Equal(EULAMenu.EULA_VERSION_KEY, PlayerPrefs.GetString(EULAMenu.EULA_VERSION_AGREED));
        }
    }
}
