/*
 * Draws the timeline ruler for the selected clip and converts between positions on it and
 * playtimes. BuildSizeSteps splits the zoom slider's 0 to 1 range into bands. Each band has a
 * frames-per-marker spacing and a marker width that grows across it. UpdateOnScreenSteps picks the
 * band for the current slider value, finds which markers lie inside the viewport, and rebuilds the
 * row with only those plus spacers for the hidden stretches. Each rebuild stores the row's total
 * width, which every position and playtime conversion scales against, so Redraw must run before
 * those conversions mean anything.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
  public class TimeStampView : MonoBehaviour, IEventResponder
  {
    /// <summary>
    /// Templates are hidden in Configure and cloned on each rebuild: template0 for the first
    /// marker, templateFinal for the last, templateSpacer for skipped widths.
    /// </summary>
    [SerializeField] private GameObject template0;
    [SerializeField] private GameObject templateStandard;
    [SerializeField] private GameObject templateFinal;
    [SerializeField] private GameObject templateSpacer;
    [SerializeField] private GameObject dummySpacer;
    [SerializeField] private GameObject graphOffsetSpacer;
    [SerializeField] private Transform spawnParent;
    [SerializeField] private RectTransform viewPort;
    [SerializeField] private RectTransform scrollContent;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private WorkArea workArea;
    [SerializeField] private GameObject markersParent;


    /// <summary>
    /// initialSpacerSize is used only in GetExactOnScreenTimeRange. dummySpacerSize is taken off
    /// the viewport width before band sizing. Every band after the first grows markers from
    /// minMarkerSize to maxMarkerSize.
    /// </summary>
    private const float initialSpacerSize = 15f;
    private const float dummySpacerSize = 30f;
    private const float minMarkerSize = 75f;
    private const float maxMarkerSize = 150f;

    /// <summary>
    /// Bands ordered by slider range. Redraw replaces them with new instances.
    /// </summary>
    private List<ScaleClick> scaleClicks = new List<ScaleClick>();
    private List<TimeStampMarker> spawnedTimeStampMarkers = new List<TimeStampMarker>();

    /// <summary>
    /// Total marker row width at the current zoom, excluding the graph offset. It is 0 until the
    /// first rebuild, and all playtime conversions scale against it.
    /// </summary>
    private float endingContentRectTransformPosition;

    private float sliderScaleValue = 0;

    /// <summary>
    /// Values from the last rebuild; UpdateOnScreenSteps rebuilds only when one differs. The band
    /// is compared by reference, so a Redraw that recreates scaleClicks forces a rebuild, and so
    /// does the initial null.
    /// </summary>
    private ScaleClick prevExpressedScaleClick;
    private int prevFistOnScreenClick;
    private int prevLastOnScreenClick;
    private float prevSliderScaleValue;

    /// <summary>
    /// Set while the graph view is active. It shifts row positions and the viewport start by a
    /// fixed 55 units.
    /// </summary>
    private bool useGraphOffset;

    /// <summary>
    /// Compared only while the slider is at 0; see Update.
    /// </summary>
    private Vector2 lastScreenSize = Vector2.zero;

    private bool configured;

    /// <summary>
    /// Must run before UpdateScaleSlider is accepted.
    /// </summary>
    public void Configure()
    {
      
      template0.SetActive(false);
      templateStandard.SetActive(false);
      templateSpacer.SetActive(false);
      templateFinal.SetActive(false);
      dummySpacer.SetActive(false);

      configured = true;
      lastScreenSize = new Vector2(Screen.width, Screen.height);
    }

    private void OnEnable()
    {
      EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
      if (EventsManager.Instance != null)
      {
        EventsManager.Instance.RegisterResponder(this, false);
      }
    }

    /// <summary>
    /// Builds the zoom bands. It picks the finest spacing on the ladder 1, 2, 5 … 54000 frames at
    /// which every marker still gets minMarkerSize. The first band uses that spacing, and each
    /// later band moves one rung finer until one frame per marker.
    /// </summary>
    void BuildSizeSteps()
    {
      float rectTransformSize = this.viewPort.GetSize().x;//is Horizontal
      // Removes the dummy spacer width and, in graph view, the 55-unit offset, so the fit is
      // computed against the space markers actually get.
      rectTransformSize -= dummySpacerSize;
      if (useGraphOffset)
      {
        rectTransformSize -= 55;
      }

      int numMaxedOutExpandedClicks = 0;
      int numMinExpanstionClicks = 0;

      int frames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
      // The first rung that fits wins, and numMaxedOutExpandedClicks counts the finer rungs below
      // it. Example: width 770 and 300 frames. Spacing 15 needs 20 × 75 = 1500, too wide; spacing
      // 30 needs 10 × 75 = 750, which fits. So 30 is chosen, with 5 finer rungs.
      if (GetStepCountForSizing(frames, 1) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 1;
      }
      else if (GetStepCountForSizing(frames, 2) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 2;
        numMaxedOutExpandedClicks = 1;
      }
      else if (GetStepCountForSizing(frames, 5) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 5;
        numMaxedOutExpandedClicks = 2;
      }
      else if (GetStepCountForSizing(frames, 10) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 10;
        numMaxedOutExpandedClicks = 3;
      }
      else if (GetStepCountForSizing(frames, 15) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 15;
        numMaxedOutExpandedClicks = 4;
      }
      else if (GetStepCountForSizing(frames, 30) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 30;
        numMaxedOutExpandedClicks = 5;
      }
      else if (GetStepCountForSizing(frames, 60) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 60;
        numMaxedOutExpandedClicks = 6;
      }
      else if (GetStepCountForSizing(frames, 150) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 150;
        numMaxedOutExpandedClicks = 7;
      }
      else if (GetStepCountForSizing(frames, 450) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 450;
        numMaxedOutExpandedClicks = 8;
      }
      else if (GetStepCountForSizing(frames, 900) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 900;
        numMaxedOutExpandedClicks = 9;
      }
      else if (GetStepCountForSizing(frames, 1800) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 1800;
        numMaxedOutExpandedClicks = 10;
      }
      else if (GetStepCountForSizing(frames, 3600) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 3600;
        numMaxedOutExpandedClicks = 11;
      }
      else if (GetStepCountForSizing(frames, 9000) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 9000;
        numMaxedOutExpandedClicks = 12;
      }
      else if (GetStepCountForSizing(frames, 18000) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 18000;
        numMaxedOutExpandedClicks = 13;
      }
      else if (GetStepCountForSizing(frames, 27000) * minMarkerSize <= rectTransformSize)
      {
        numMinExpanstionClicks = 27000;
        numMaxedOutExpandedClicks = 14;
      }
      else
      {
        numMinExpanstionClicks = 54000;
        numMaxedOutExpandedClicks = 15;
      }

      // The first band only grows from the fill width to 150, so its slider share is its remaining
      // growth against one unit per later band. With 770 and 10 steps: maxUISize 77, margin ≈
      // 0.487, first band 0 to ≈ 0.089, and each later band ≈ 0.182.
      float maxUISize = rectTransformSize / GetStepCountForSizing(frames, numMinExpanstionClicks);
      float normalizedScaleMargin = (1 - maxUISize / maxMarkerSize);
      float normalizedMaxClick = normalizedScaleMargin / (numMaxedOutExpandedClicks + normalizedScaleMargin);
      float normalizedScalePerClick = (1 - normalizedMaxClick) / (numMaxedOutExpandedClicks);

      scaleClicks = new List<ScaleClick>();
      // The first band grows from the fill width to maxMarkerSize. Later bands restart at
      // minMarkerSize, so each boundary drops the width from 150 to 75 as the spacing gets finer.
      scaleClicks.Add(new ScaleClick(0, normalizedMaxClick, maxUISize, maxMarkerSize, numMinExpanstionClicks));

      float currMinNormalizedScaleVal = normalizedMaxClick;
      int numFramesCurr = numMinExpanstionClicks;

      // Coarsest first, so index + 1 is the next finer spacing. The loop count equals the rungs
      // below the start, so the last band is one frame per marker.
      List<int> framesList = new List<int>();
      framesList.Add(54000);
      framesList.Add(27000);
      framesList.Add(18000);
      framesList.Add(9000);
      framesList.Add(3600);
      framesList.Add(1800);
      framesList.Add(900);
      framesList.Add(450);
      framesList.Add(150);
      framesList.Add(60);
      framesList.Add(30);
      framesList.Add(15);
      framesList.Add(10);
      framesList.Add(5);
      framesList.Add(2);
      framesList.Add(1);      

      for (int i = 0; i < numMaxedOutExpandedClicks; i++)
      {
        int index = framesList.IndexOf(numFramesCurr);
        scaleClicks.Add(new ScaleClick(currMinNormalizedScaleVal, currMinNormalizedScaleVal + normalizedScalePerClick, minMarkerSize, maxMarkerSize, framesList[index + 1]));
        currMinNormalizedScaleVal += normalizedScalePerClick;
        numFramesCurr = framesList[index + 1];
      }

    }

    /// <summary>
    /// Scrolling only changes which markers are visible; a rebuild follows only if that set
    /// changed.
    /// </summary>
    public void HandleScroll(Vector2 scroll)
    {
      UpdateOnScreenSteps();
    }

    void UpdateOnScreenSteps()
    {
      // 1) figure out which markers should be on screen - we only instantiate those we need
      float screenViewStart = -scrollContent.GetPosition().x;
      // Content moved right of its origin counts as start 0.
      if (screenViewStart < 0) { screenViewStart = 0; }
      if (useGraphOffset) { screenViewStart += 55f; }
      float screenViewEnd = screenViewStart + viewPort.GetSize().x;
      
      // 2) Update those markers to be the size they should be

      ScaleClick expressedScaleClick = GetScaleClick(sliderScaleValue);
      // A width in row units, not a time.
      double durationPerMarker = expressedScaleClick.GetUISize(sliderScaleValue);

      float normalizedRemainderStep = GetNormalizedRemainderStep(AnimationManager.Instance.selectedAnimationClip.durationInFrames, expressedScaleClick.framesPerStep);

      Dictionary<int, double> steps = new Dictionary<int, double>();

      // Example: 300 frames at 30 gives 9 + 1 + 1 = 11 markers (0 to 300). 310 frames gives 12,
      // and the extra slot is later replaced by a remainder spacer.
      int numSteps = GetNumWholeSteps(AnimationManager.Instance.selectedAnimationClip.durationInFrames, expressedScaleClick.framesPerStep);
      numSteps++; // to end
      if (AnimationManager.Instance.selectedAnimationClip.durationInFrames > 1) { numSteps++; } // to include 0
      if (normalizedRemainderStep > 0) { numSteps++; } //one more to cover the final steps

      // Start positions per index. The gap after index 1 is half a width and the others are full:
      // with width 77 the entries are 0, 77, 115.5, 192.5 ….
      double curr = 0;
      if (useGraphOffset) { curr += 55; }
      for (int i = 0; i < numSteps; i++)
      {
        steps.Add(i,curr);

        if(i == 1)
        {
          curr += durationPerMarker / 2;
        }
        else if (normalizedRemainderStep > 0)
        {
          if (i == numSteps - 1)
          {
            curr += durationPerMarker / 2;
          }
          else
          {
            curr += durationPerMarker;
          }
        }
        else
        {
          curr += durationPerMarker;
        }
      }
      
      // First is the index whose gap holds screenViewStart, else the last index. Last is the index
      // before the first entry past screenViewEnd, else the last index. The end search begins
      // where the start was found.
      bool pastInStart = false;
      int firstOnScreenClick = 0;

      bool pastEndStart = false;
      int lastOnScreenClick = 0;

      for (int i = 0; i < numSteps; i++)
      {
        if (!pastInStart)
        {
          if (i < numSteps - 1)
          {
            if (steps[i] <= screenViewStart && steps[i + 1] > screenViewStart)
            {
              firstOnScreenClick = i;
              pastInStart = true;
            }
          }
          else
          {
            firstOnScreenClick = i;
            pastInStart = true;
          }
        }

        if (pastInStart && !pastEndStart)
        {
          if (i < numSteps - 1)
          {
            if (steps[i] > screenViewEnd)
            {
              lastOnScreenClick = i - 1;
              pastEndStart = true;
            }
          }
          else
          {
            lastOnScreenClick = i;
            pastEndStart = true;
          }
        }
      }

      bool needToUpdate = false;
      bool sendSizeChangeEvent = false;
      if (prevFistOnScreenClick != firstOnScreenClick)
      {
        needToUpdate = true;
      }
      if (prevLastOnScreenClick != lastOnScreenClick)
      {
        needToUpdate = true;
      }
      if (prevExpressedScaleClick != expressedScaleClick)
      {
        needToUpdate = true;
        sendSizeChangeEvent = true;
      }
      if (!Mathf.Approximately(prevSliderScaleValue, sliderScaleValue))
      {
        needToUpdate = true;
        sendSizeChangeEvent = true;
      }

      if (needToUpdate)
      {
        Vector2 scrollTranslation = scrollRect.normalizedPosition;

        // 3. delete all spawned objects, make new ones
        for (int i = 0; i < spawnedTimeStampMarkers.Count; i++)
        {
          Destroy(spawnedTimeStampMarkers[i].gameObject);
        }
        spawnedTimeStampMarkers = new List<TimeStampMarker>();

        bool haveSpawnedStartSpacer = false;
        bool haveSpawnedEndSpacer = false;

        for (int i = 0; i < numSteps; i++)
        {
          GameObject currTemplate = templateStandard;
          // Slot width: a full marker width, halved for the first and final markers.
          double marginHalfForStarts = durationPerMarker;

          bool didSpawnStart = false;
          // check if we need to set it to 0 template
          if (i == 0)
          {
            currTemplate = template0;
            marginHalfForStarts = marginHalfForStarts / 2;
            didSpawnStart = true;
          }

          if (normalizedRemainderStep > 0)
          {
            // check is we are at the start of the partial
            if (i == numSteps - 2)
            {
              currTemplate = templateFinal;
              marginHalfForStarts = marginHalfForStarts / 2;
              didSpawnStart = true;
            }
            else if (i == numSteps - 1)
            {
              continue;
            }
          }
          else
          {

            if (i == numSteps - 1)
            {
              currTemplate = templateFinal;
              marginHalfForStarts = marginHalfForStarts / 2;
              didSpawnStart = true;
            }
          }


          // One spacer stands in for every hidden marker before the visible range. It is spawned
          // at the first non-end index, normally 1. When the range starts at 0, no start spacer is
          // made.
          if (!didSpawnStart && i <= firstOnScreenClick && !haveSpawnedStartSpacer)
          {
            double adjustedWidth = (firstOnScreenClick - i) * durationPerMarker;
            GameObject go1 = Instantiate(templateSpacer, spawnParent);
            go1.name = "startSpacer";
            go1.SetActive(true);
            TimeStampMarker marker1 = go1.GetComponent<TimeStampMarker>();

            marker1.UpdateSize((float)adjustedWidth);

            spawnedTimeStampMarkers.Add(marker1);
            haveSpawnedStartSpacer = true;
          }

          // Covers hidden markers after the range, up to but excluding the final marker and any
          // remainder slot. Example: 11 slots, lastOnScreenClick 5, spawned at i 6: (11 − 6 − 1) ×
          // width covers indices 6 to 9.
          if (!didSpawnStart && i > lastOnScreenClick && !haveSpawnedEndSpacer)
          {
            int numOnOffScreen = numSteps - i - 1;
            if (normalizedRemainderStep > 0)
            {
              numOnOffScreen -= 1;
            }
            double adjustedWidth = (numOnOffScreen) * durationPerMarker;
            GameObject go1 = Instantiate(templateSpacer, spawnParent);
            go1.name = "endSpacer";
            go1.SetActive(true);
            TimeStampMarker marker1 = go1.GetComponent<TimeStampMarker>();

            marker1.UpdateSize((float)adjustedWidth);

            spawnedTimeStampMarkers.Add(marker1);
            haveSpawnedEndSpacer = true;
          }


          bool isOnScreen = false;
          // The first and final markers are always spawned; the others only within the visible
          // range.
          if(didSpawnStart || (i >= firstOnScreenClick && i <= lastOnScreenClick))
          {
            isOnScreen = true;
          }

          if (isOnScreen)
          {
            GameObject go1 = Instantiate(currTemplate, spawnParent);
            go1.SetActive(true);
            TimeStampMarker marker1 = go1.GetComponent<TimeStampMarker>();
            // The label is this slot's frame count, so a 310-frame clip at 30 shows 300 on its
            // final marker.
            marker1.Configure(TimecodeTextHelper.FramesToString(i * expressedScaleClick.framesPerStep), (float)marginHalfForStarts);

            spawnedTimeStampMarkers.Add(marker1);
          }
        }

        if (normalizedRemainderStep > 0)
        {
          GameObject go1 = Instantiate(templateSpacer, spawnParent);
          go1.SetActive(true);
          TimeStampMarker marker1 = go1.GetComponent<TimeStampMarker>();

          float singleMarkerSize = expressedScaleClick.GetUISize(sliderScaleValue);
          // Example: 310 frames at 30 per marker gives 10/30, a third of a marker width.
          float adjustedWidth = normalizedRemainderStep * singleMarkerSize;

          marker1.UpdateSize((float)adjustedWidth);

          spawnedTimeStampMarkers.Add(marker1);
        }

        // The first marker is always spawned, so the list is never empty here.
        dummySpacer.transform.SetSiblingIndex(spawnedTimeStampMarkers[spawnedTimeStampMarkers.Count - 1].transform.GetSiblingIndex() + 1);
        dummySpacer.SetActive(true);

        prevExpressedScaleClick = expressedScaleClick;
        prevSliderScaleValue = sliderScaleValue;
        prevFistOnScreenClick = firstOnScreenClick;
        prevLastOnScreenClick = lastOnScreenClick;

        //force sorters to be last so they're on top
        workArea.gameObject.transform.SetSiblingIndex(spawnParent.childCount);
        markersParent.transform.SetSiblingIndex(spawnParent.childCount);

        // Applies the new widths in this frame instead of waiting for the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(spawnParent as RectTransform);
        // Equals the sum of spawned widths. For 300 frames at 30 and width 77: half + 9 + half =
        // 10 × 77 = 770.
        endingContentRectTransformPosition = GetStepCountForSizing(AnimationManager.Instance.selectedAnimationClip.durationInFrames, prevExpressedScaleClick.framesPerStep) * (float)durationPerMarker;

        // Pure scrolls rebuild without this event; only band or slider changes send it.
        if (sendSizeChangeEvent)
        {
          EventsManager.Instance.SendEvent(new UIEvent_AnimationTimeFrameZoomChanged());
        }
      }
    }

    /// <summary>
    /// Example: 300 frames at 30 gives 10 − 1 = 9; 10 frames at 30 gives −1, which is clamped to 0.
    /// </summary>
    private int GetNumWholeSteps(int framesDuration, int framesPerStep)
    {
      int steps = Mathf.FloorToInt(((float)framesDuration / (float)framesPerStep)) - 1;
      if (steps < 0)
      {
        steps = 0;
      }

      return steps;
    }

    /// <summary>
    /// The fraction of one step left over, from 0 up to below 1.
    /// </summary>
    private float GetNormalizedRemainderStep(int framesDuration, int framesPerStep)
    {
      return (float)(framesDuration % framesPerStep) / (float)framesPerStep;
    }

    /// <summary>
    /// Row length in marker widths: the two half-width end markers make one. Examples: 300 at 30
    /// gives 10; 10 at 30 gives 1.333; 0 frames gives 1.
    /// </summary>
    private float GetStepCountForSizing(int framesDuration, int framesPerStep)
    {
      int wholeSteps = GetNumWholeSteps(framesDuration, framesPerStep);

      float startingVal = 0.5f;
      float otherVal = 0.5f;
      float normalizedRemainder = GetNormalizedRemainderStep(framesDuration, framesPerStep);

      return (float)wholeSteps + startingVal + otherVal + normalizedRemainder;
    }

    /// <summary>
    /// Exact 0 and 1 are matched first, because the loop treats bands as (min, max] and would miss
    /// 0. Returns null when no band holds the value.
    /// </summary>
    ScaleClick GetScaleClick(float sliderScaleVal)
    {
      if (Mathf.Approximately(sliderScaleVal, 0))
      {
        return scaleClicks[0];
      }

      if (Mathf.Approximately(sliderScaleVal, 1))
      {
        return scaleClicks[scaleClicks.Count - 1];
      }

      for (int i = 0; i < scaleClicks.Count; i++)
      {
        if (sliderScaleVal > scaleClicks[i].minNormalizedScale && sliderScaleVal <= scaleClicks[i].maxNormalizedScale)
        {
          return scaleClicks[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Ignored until Configure runs.
    /// </summary>
    public void UpdateScaleSlider(float value)
    {
      if (!configured) { return; }
      sliderScaleValue = value;

      UpdateOnScreenSteps();
    }

    /// <summary>
    /// Rounds to the nearest frame, e.g. 2.51 s at 30 FPS gives frame 75.
    /// </summary>
    public int GetFrameFromRectTransformPosition(float rectTransformPosition)
    {
      return Mathf.RoundToInt(GetPlaytimeFromRectTransformPosition(rectTransformPosition) * AnimationManager.Instance.selectedAnimationClip.FPS);
    }

    /// <summary>
    /// Clamped linear map from row position to seconds. Example: row 770 wide, clip 10 s. Position
    /// 385 gives 5 s, 770 or more gives 10 s, and 0 or less gives 0.
    /// </summary>
    public float GetPlaytimeFromRectTransformPosition(float rectTransformPosition)
    {
      if (useGraphOffset)
      {
        rectTransformPosition -= 55;
      }

      int frames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
      if (rectTransformPosition <= 0)
      {
        return 0;
      }
      if(rectTransformPosition >= endingContentRectTransformPosition)
      {
        return (float)frames / (float)AnimationManager.Instance.selectedAnimationClip.FPS;
      }

      float percentageLerp = Mathf.InverseLerp(0, endingContentRectTransformPosition, rectTransformPosition);

      return Mathf.Lerp(0, (float)frames / (float)AnimationManager.Instance.selectedAnimationClip.FPS, percentageLerp);
    }

    /// <summary>
    /// The same map without clamping, so positions off the row give negative or over-length times.
    /// </summary>
    public float GetUnclampedPlayfromFromRectTransformPosition(float rectTransformPosition)
    {
      if (useGraphOffset)
      {
        rectTransformPosition -= 55;
      }

      int frames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

      float percentageVal = rectTransformPosition / endingContentRectTransformPosition;
      return (float)frames / (float)AnimationManager.Instance.selectedAnimationClip.FPS * percentageVal;
    }

    public float GetRectTransformPositionFromFrame(int frame)
    {
      return GetRectTransformPositionFromPlaytime((float)frame / (float)AnimationManager.Instance.selectedAnimationClip.FPS);
    }

    /// <summary>
    /// Inverse of the playtime lookup, measured from the row start without adding the graph offset.
    /// With bound false, out-of-clip times map off the row. A zero-length clip gives 0.
    /// </summary>
    public float GetRectTransformPositionFromPlaytime(float playtime, bool bound = true)
    {
      float absoluteDuration = (float)AnimationManager.Instance.selectedAnimationClip.durationInFrames / (float)AnimationManager.Instance.selectedAnimationClip.FPS;
      if(absoluteDuration <= 0)
      {
        return 0;
      }

      float percentagePlaytime = playtime / absoluteDuration;

      if (bound)
      {
        percentagePlaytime = Mathf.Clamp01(percentagePlaytime);
      }

      return percentagePlaytime * endingContentRectTransformPosition;
    }

    /// <summary>
    /// With default clamping the result is 0 to 1.
    /// </summary>
    public float GetNormalizedPositionOfFrame(int frame)
    {
      float rectPostion = GetRectTransformPositionFromFrame(frame);

      return Mathf.InverseLerp(0, endingContentRectTransformPosition, rectPostion);
    }

    /// <summary>
    /// UpdateOnScreenSteps reads the bands BuildSizeSteps just made, so the order matters.
    /// </summary>
    public void Redraw()
    {
      BuildSizeSteps();
      UpdateOnScreenSteps();
    }

    /// <summary>
    /// Only at slider 0, where the first band is fitted to the viewport, does a screen size change
    /// trigger a redraw.
    /// </summary>
    public void Update()
    {
      if (Mathf.Approximately(sliderScaleValue, 0))
      {
        if (lastScreenSize.x != Screen.width || lastScreenSize.y != Screen.height)
        {
          lastScreenSize = new Vector2(Screen.width, Screen.height);
          Redraw();
        }
      }
    }

    /// <summary>
    /// Switching views toggles the 55-unit offset, which changes the usable width, so the bands are
    /// rebuilt.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
      if (baseEvent is UIEvent_AnimationViewEnteredGraph)
      {
        useGraphOffset = true;
        graphOffsetSpacer.SetActive(true);

        Redraw();
      }
      else if (baseEvent is UIEvent_AnimationViewEnteredDope || baseEvent is UIEvent_AnimationViewEnteredSimulate)
      {
        useGraphOffset = false;
        graphOffsetSpacer.SetActive(false);

        Redraw();
      }
      else if(baseEvent is UIEvent_AnimationDurationChanged)
      {
        Redraw();
      }
      else if(baseEvent is UIEvent_UndoStackChanged undoStackChanged)
      {
        // Redraws for undo stack changes carrying a clip duration state, except those of type
        // Register.
        if(StudioUndo.GetCommandState<AnimationClipDurationChangedCommandState>(undoStackChanged.commandState) != null)
        {
          if(undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
          {
            Redraw();
          }
        }
      }
    }

    /// <summary>
    /// Returns unclamped seconds at the viewport edges, after moving the start edge back by
    /// initialSpacerSize; a negative start is not clamped.
    /// </summary>
    public Vector2 GetExactOnScreenTimeRange()
    {
      float screenViewStart = -scrollContent.GetPosition().x;
      float screenViewEnd = screenViewStart + viewPort.GetSize().x;

      screenViewStart -= initialSpacerSize;

      float unclampedPlaytimeStart = GetUnclampedPlayfromFromRectTransformPosition(screenViewStart);
      float unclampedPlaytimeEnd = GetUnclampedPlayfromFromRectTransformPosition(screenViewEnd);

      return new Vector2(unclampedPlaytimeStart, unclampedPlaytimeEnd);
    }

    /// <summary>
    /// One slider band: its range, a width running from startingSize to endingSize across it, and
    /// its spacing in frames.
    /// </summary>
    private class ScaleClick
    {
      public float minNormalizedScale;
      public float maxNormalizedScale;
      public float startingSize;
      public float endingSize;
      public int framesPerStep;

      public ScaleClick(float minNormalizedScale, float maxNormalizedScale, float startingSize, float endingSize, int framesPerStep)
      {
        this.minNormalizedScale = minNormalizedScale;
        this.maxNormalizedScale = maxNormalizedScale;
        this.startingSize = startingSize;
        this.endingSize = endingSize;
        this.framesPerStep = framesPerStep;
      }

      public float GetUISize(float normalizedScale)
      {
        // A one-frame-per-marker first band whose fill width is already at least endingSize keeps
        // the fill width.
        if(framesPerStep == 1 && startingSize >= endingSize)
        {
          return startingSize;
        }

        // Example: band 0.089 to 0.271, width 75 to 150. A slider of 0.18 sits about halfway, so
        // the width is ≈ 112.5.
        float lerp = Mathf.InverseLerp(minNormalizedScale, maxNormalizedScale, normalizedScale);

        return Mathf.Lerp(startingSize, endingSize, lerp);
      }
    }
  }
}
