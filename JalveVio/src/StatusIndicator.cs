using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A red, yellow or green status light. UpdateStatus fades to the new colour, and ShowPing flashes
/// a ring in a colour that then fades out.
/// </summary>
public class StatusIndicator : MonoBehaviour
{
    [SerializeField] protected Image indicatorImage;
    [SerializeField] protected Image pingImage;
    [SerializeField] protected Color red = Color.red;
    [SerializeField] protected Color yellow = Color.yellow;
    [SerializeField] protected Color green = Color.green;

    private const float FADE_TIME = 0.25f;
    private const float PING_TIME = 0.75f;

    public void UpdateStatus(StatusIndicatiorColor status)
    {
        if (indicatorImage != null)
        {
            indicatorImage.DOColor(ColorFor(status), FADE_TIME);
        }
    }

    public void UpdateStatusNonAnimated(StatusIndicatiorColor status)
    {
        if (indicatorImage != null)
        {
            indicatorImage.color = ColorFor(status);
        }
    }

    public void ShowPing(StatusIndicatiorColor status)
    {
        if (pingImage != null)
        {
            pingImage.color = ColorFor(status);
            pingImage.DOFade(0, PING_TIME);
        }
    }

    /// <summary>
    /// Re-reads the status of whatever the indicator shows.
    /// </summary>
    public virtual void Refresh()
    {
    }

    protected Color ColorFor(StatusIndicatiorColor status)
    {
        switch (status)
        {
            case StatusIndicatiorColor.Green:
                return green;
            case StatusIndicatiorColor.Yellow:
                return yellow;
            default:
                return red;
        }
    }
}
