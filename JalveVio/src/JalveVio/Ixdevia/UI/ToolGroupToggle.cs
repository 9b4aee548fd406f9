/*
 * Tints its Image toward the active or inactive colour over 0.25 seconds when its group calls
 * SetActive, and forwards clicks to the assigned ToolGroup, which decides what a click does.
 */
using DG.Tweening;
using JalveVio.Ixdevia;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    [RequireComponent(typeof(Image))]
    public class ToolGroupToggle : MonoBehaviour
    {
      public Color activeColor;
        public Color inactiveColor;
        public ToolGroup toolGroup;

        private Image toggleImage;

        private void Awake()
        {
            toggleImage = GetComponent<Image>();
        }

        public void SetActive(bool active)
        {
            toggleImage.DOColor(active ? activeColor : inactiveColor, 0.25f).SetEase(Ease.OutQuad);
        }

        public void HandleClick()
        {
            toolGroup.HandleToggleClick(this);
        }
    }
}
