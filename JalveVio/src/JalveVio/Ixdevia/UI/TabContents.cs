/*
 * Grows and shrinks a tab content area by tweening its LayoutElement's preferred height in
 * response to spawn, despawn and size change events from menu spawners. It keeps a list of the
 * spawners currently shown and tracks the active one. Spawning a different spawner hides the
 * previous one. Once no shown spawners remain, LateUpdate collapses the area to zero and then
 * hides the last active spawner. Each tween step sends UIEvent_TabContentSizeChangeTweened, and
 * the camera is set off center while the content takes more than half the canvas height.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JalveVio.Bottango.UI;
using JalveVio.Ixdevia;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class TabContents : MonoBehaviour, Core.Events.IEventResponder
    {

        [SerializeField] private LayoutElement layout;
        [SerializeField] private RectTransform canvasRT;
        private List<Core.UI.BaseMenuSpawner> shownMenus = new List<Core.UI.BaseMenuSpawner>();
        private bool isShown;
        private Core.UI.BaseMenuSpawner activeSpawner;
        /// <summary>
        /// Non-null only while a collapse tween is running; cleared when that tween completes or
        /// when a new show kills it.
        /// </summary>
        private Tween killTween;
        void Start()
        {
            Core.Events.EventsManager.Instance.RegisterResponder(this, true);
        }
        private void OnDestroy()
        {
            if (Core.Events.EventsManager.Instance != null)
            {
                Core.Events.EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(Core.Events.BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_TabContentFillSpawned spawned)
            {
                if (!shownMenus.Contains(spawned.spawnedMenu))
                {
                    shownMenus.Add(spawned.spawnedMenu);
                }

                // Only a different spawner swaps the tab; a repeat spawn from the active one
                // leaves the current size and tween alone unless a collapse is running.
                if (activeSpawner != spawned.spawnedMenu)
                {
                    // The previous spawner is hidden and removed from the shown list before the
                    // new one takes over, so a swap never leaves two spawners counted.
                    if (activeSpawner != null)
                    {
                        activeSpawner.Hide(true);
                    }

                    if (shownMenus.Contains(activeSpawner))
                    {
                        shownMenus.Remove(activeSpawner);
                    }

                    activeSpawner = spawned.spawnedMenu;

                    HandleShowTab(spawned.desiredSize);
                }
                else if (killTween != null)
                {
                    HandleShowTab(spawned.desiredSize);
                }
            }
            else if (baseEvent is UIEvent_TabContentFillDeSpawned despawned)
            {
                // Only removes the spawner; the collapse itself happens in LateUpdate once the
                // list is empty.
                if (shownMenus.Contains(despawned.despawnedMenu))
                {
                    shownMenus.Remove(despawned.despawnedMenu);
                }
            }
            else if (baseEvent is UIEvent_TabContentSizeChange sizeChange)
            {
                HandleShowTab(sizeChange.newSize);
            }
        }

        private void LateUpdate()
        {
            //even if one hasn't been killed, if the shown menus are now empty we need to hide the contents
            if (isShown && shownMenus.Count == 0)
            {
                killTween = DOTween.To( () => layout.preferredHeight, x => layout.preferredHeight = x, 0.0f, 0.25f)
                    .OnComplete(() =>
                    {
                        // activeSpawner is cleared and hidden only when the collapse finishes. A
                        // new show kills this tween first, and the callback then never runs.
                        var previousSpawner = activeSpawner;

                        activeSpawner = null;
                        if (previousSpawner != null)
                        {  
                            previousSpawner.Hide( false ); 
                        }
                        killTween = null;
                    }).OnUpdate(UpdateTween);
                isShown = false;
                CameraControl.Instance.SetOffCenter(false);
            }
        }

        private void HandleShowTab(float offset)
        {
            if (killTween != null)
            {
                killTween.Kill();
                killTween = null;
            }
            DOTween.To( () => layout.preferredHeight, x => layout.preferredHeight = x, offset, 0.25f).OnUpdate(UpdateTween);
            // The camera goes off center when the requested height exceeds half the canvas height:
            // on a canvas 1000 high, 600 gives 0.6 and sets it, while 400 gives 0.4 and clears it.
            CameraControl.Instance.SetOffCenter(( offset/canvasRT.GetSize().y > 0.5f));
            isShown = true;
        }

        private void UpdateTween()
        {
            Core.Events.EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChangeTweened());
        }
    }
}     
