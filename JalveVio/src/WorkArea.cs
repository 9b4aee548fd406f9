using UnityEngine;

/// <summary>
/// The timeline's work-area overlay; TimeStampView keeps it drawn above the time stamp markers.
/// </summary>
public class WorkArea : MonoBehaviour
{
}
