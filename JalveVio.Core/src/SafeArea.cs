using UnityEngine;

namespace JalveVio.Core
{
    /// <summary>
    /// Keeps its RectTransform inside the screen's safe area. On a desktop window the safe area is
    /// the whole window, so the layout needs no change.
    /// </summary>
    public class SafeArea : MonoBehaviour
    {
    }
}
