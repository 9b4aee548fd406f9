/*
 * Drives the on-screen marker for one target pose. It colours its images from the pose, fades
 * selection layers in and out with DOTween, flashes the main image to show valid or invalid
 * targets, and sizes itself from the pose. Configure must run first, because it stores the pose
 * that UpdateSize reads and the starting colour that the indication methods return to.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TargetPoseViewModel : MonoBehaviour
{
    [SerializeField] private Image targetImage;
    [SerializeField] private Image targetCenter;
    [SerializeField] private Image selectedCenter;
    [SerializeField] private Image selectedImage;

    /// <summary>
    /// The colour that ClearIndicatable and the invalid flicker work from; set in Configure and
    /// UpdateStartingColor.
    /// </summary>
    private Color startingColor;

    /// <summary>
    /// Kept so ClearIndicatable can stop a running indication, including the endless valid loop.
    /// </summary>
    private Tweener indicationTween = null;

    private TargetPose targetPose;

    public void Configure(TargetPose targetPose)
    {
        this.targetPose = targetPose;

        startingColor = targetPose.Color;

        targetImage.color = targetPose.Color;
        // The centre takes the pose's colour but starts fully transparent, and both selection
        // layers also start transparent; SetSelected fades all three in.
        targetCenter.color = new Color(targetPose.Color.r, targetPose.Color.g, targetPose.Color.b, 0);
        selectedCenter.color = new Color(selectedCenter.color.r, selectedCenter.color.g, selectedCenter.color.b, 0);
        selectedImage.color = new Color(selectedImage.color.r, selectedImage.color.g, selectedImage.color.b, 0);

        UpdateSize();
    }

    public void UpdateStartingColor(Color partColor)
    {
        startingColor = partColor;
        targetImage.color = partColor;
        // The centre takes partColor's own alpha, not the zero alpha Configure gives it.
        targetCenter.color = partColor;
    }

    public void SetSelected()
    {
        // All three layers fade over 0.25 s with the same easing, so they stay in step.
        selectedCenter.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
        selectedImage.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
        targetCenter.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
    }

    public void SetUnselected()
    {
        selectedCenter.DOFade(0, 0.25f).SetEase(Ease.OutQuad);
        selectedImage.DOFade(0, 0.25f).SetEase(Ease.OutQuad);
        targetCenter.DOFade(0, 0.25f).SetEase(Ease.OutQuad);
    }

    public void SetValidIndicatable()
    {
        Color flickerColor = Color.white;
        
        // Loops forever (-1), yoyoing between the current colour and white until ClearIndicatable
        // kills it.
        indicationTween = targetImage.DOColor(flickerColor, 0.75f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
    }

    public void SetInvalidIndicatable()
    {
        // A single non-looping tween toward a tint 75% of the way from the starting colour to
        // yellow, at alpha 0.35.
        Color flickerColor = Color.Lerp(startingColor, new Color(1, 1, 0, 1), 0.75f);
        flickerColor.a = 0.35f;

        indicationTween = targetImage.DOColor(flickerColor, 0.725f).SetEase(Ease.InOutQuad);

    }

    public void ClearIndicatable(bool isIndicated)
    {
        indicationTween.Kill();

        if(isIndicated)
        {
            targetImage.color = startingColor;

            // Snaps back to the starting colour, then runs four 0.1 s yoyo loops (two flashes to
            // white and back) and eases to the starting colour over 0.25 s.
            targetImage.DOColor(Color.white, 0.1f).SetEase(Ease.InOutQuad).SetLoops(4, LoopType.Yoyo).OnComplete(() => {
                targetImage.DOColor(startingColor, 0.25f);});
        }
        else
        {
            // Without indication, the image simply eases back to the starting colour.
            targetImage.DOColor(startingColor, 0.25f);
        }
    }

    /// <summary>
    /// The marker is square: both sides come from Size.x at 50 units per unit of size.
    /// </summary>
    public void UpdateSize()
    {
        (transform as RectTransform).sizeDelta = new Vector2(50 * targetPose.Size.x, 50 * targetPose.Size.x);
    }
}
