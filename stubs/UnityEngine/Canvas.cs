// Stand-in for Unity's Canvas, CanvasGroup and RenderMode (UnityEngine): plain holders.
namespace UnityEngine
{
    /// <summary>
    /// Only WorldSpace is named; Unity's default value 0 is ScreenSpaceOverlay.
    /// </summary>
    public enum RenderMode
    {
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public float scaleFactor { get; set; } = 1f;

    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

    }
}
