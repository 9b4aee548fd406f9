/*
 * Base for rows of toggles in which at most one is highlighted. Subclasses fill the toggles list
 * and call SetToggleActive, which recolours every toggle and slides a shared selector image under
 * the active one, or fades the selector out when none is active. Instances register with
 * EventsManager in Awake. Subclasses override HandleEvent and HandleToggleClick, both of which are
 * empty here.
 */
using System.Collections.Generic;
using DG.Tweening;
using JalveVio.Ixdevia;
using JalveVio.Ixdevia.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ToolGroup : MonoBehaviour, IEventResponder
    {
        public RectTransform selectorImage;
        public CanvasGroup selectorImageCanvasGroup;
        public float tweenTime;

        protected List<ToolGroupToggle> toggles = new List<ToolGroupToggle>();
        protected ToolGroupToggle activeToggle;

        protected virtual void Awake()
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        protected virtual void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// Rebuilds the parent layout first so the active toggle's anchoredPosition is current
        /// before the tween reads it; activeToggle must not be null.
        /// </summary>
        public void MoveSelectorToActive()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            selectorImage.DOAnchorPos(((activeToggle.transform as RectTransform).anchoredPosition), tweenTime)
                .SetEase(Ease.OutQuad);
        }

        protected void SetToggleActive(ToolGroupToggle toggle)
        {
            activeToggle = toggle;
            foreach (var item in toggles)
            {
                if (item != activeToggle)
                {
                    item.SetActive(false);
                }
            }

            if (activeToggle != null)
            {
                activeToggle.SetActive(true);
                MoveSelectorToActive();
                // A fade runs only when the alpha is not already at its goal, so repeated calls
                // don't restart a finished fade.
                if (selectorImageCanvasGroup.alpha < 1.0f)
                {
                    selectorImageCanvasGroup.DOFade(1.0f, tweenTime);
                }
            }
            else if (selectorImageCanvasGroup.alpha > 0.0f)
            {
                selectorImageCanvasGroup.DOFade(0.0f, tweenTime);
            }
        }

        public virtual void HandleToggleClick(ToolGroupToggle toggle)
        {
            
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
            
        }
    }
}
