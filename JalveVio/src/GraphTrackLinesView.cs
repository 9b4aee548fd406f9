using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Draws a track's bezier curves across several UILineRenderers. Each renderer holds a chunk of
/// keyframes, which keeps every renderer under the vertex cap.
/// </summary>
public class GraphTrackLinesView
{
    private AnimationKeyframesView keyframesView;
    private TimeStampView timeStampView;
    private List<UILineRenderer> instantiatedRenderers = new List<UILineRenderer>();
    private BotAnimationTrack animationTrack;
    private UILineRenderer lineTemplate;
    private AnimationTrackColors colors;

    private const int MAX_VTRX_PER_RENDERER = 60000;


    public GraphTrackLinesView(AnimationKeyframesView keyframesView, TimeStampView timeStampView, BotAnimationTrack animationTrack, UILineRenderer lineTemplate, AnimationTrackColors colors)
    {
        this.keyframesView = keyframesView;
        this.timeStampView = timeStampView;
        this.animationTrack = animationTrack;
        this.lineTemplate = lineTemplate;
        this.colors = colors;
    }


    /// <summary>
    /// Method to draw the lines between keyframes to the screen. Uses multiple instances of the UILineRenderer class in order to avoid vertex limitations
    /// of the original set up.
    /// 
    /// First, the number of points needed to be drawn are calculated. The more bezier points per curve segment, the more points in the render needed.
    /// From there, the maximum number of points per UILineRender and the number of UILineRenders needed are found.
    /// 
    /// If more UILinesRenders are needed than already instantiated, more are created.
    /// If fewer UILinesRenders are needed than already instantiated, the extra unused UILineRenders are destoryed.
    /// 
    /// After enough UILinesRenders are ready to be drawn to, the method the loops through the UILineRenders, drawing the maximum number of keyframePoints
    /// that each UILineRenders can handle, until all keyframePoints are placed.
    /// 
    /// Note, each UILineRender has its own set of keyframes. However, the last keyframe of one UILineRender is the first keyframe of the next.
    /// This is so there are no gaps between each chunk of keyframes when drawn.
    /// </summary>
    public void Draw()
    {
        //the number of vertices drawn for each curve segment between keyframes
        int keyframeCount = animationTrack.keyframes.Count;
        // Assumes 8 vertices per bezier segment. For example, with 10 segments per curve, each
        // keyframe costs 80 vertices, so 60000 / 80 = 750 keyframes fit in one renderer.
        int keyframePointsCount = lineTemplate.BezierSegmentsPerCurve * 8;

        //the number of keyframes that will be within each UILineRenderer, apart from the last one
        int keyFramesPerRenderer = Mathf.FloorToInt(MAX_VTRX_PER_RENDERER / (float)keyframePointsCount);

        //the number of total UILineRenderers that will need to be instatiated
        int neededRendererCount = Mathf.CeilToInt((float)keyframeCount / keyFramesPerRenderer);

        //Check to make sure there is a UILineRender for each of the needed UILineRenderers.
        if (instantiatedRenderers.Count < neededRendererCount)
        {
            //create more UILineRenders
            for (int i = instantiatedRenderers.Count; i < neededRendererCount; i++)
            {
                UILineRenderer instantiatedLineRenderer = GameObject.Instantiate(lineTemplate, lineTemplate.transform.parent);
                instantiatedLineRenderer.gameObject.SetActive(true);
                instantiatedRenderers.Add(instantiatedLineRenderer);
            }
        }
        else if (instantiatedRenderers.Count > neededRendererCount)
        {
            //destroy extra UILineRenders that are no longer needed
            List<UILineRenderer> extraLineRenderers = new List<UILineRenderer>();
            // The extras are collected first and removed afterwards, because removing from
            // instantiatedRenderers while indexing over it would skip items.
            for (int i = neededRendererCount; i < instantiatedRenderers.Count; i++)
            {
                extraLineRenderers.Add(instantiatedRenderers[i]);
            }
            foreach (var extra in extraLineRenderers)
            {
                GameObject.Destroy(extra.gameObject);
                instantiatedRenderers.Remove(extra);
            }
        }

        UpdateColors();

        //Calculate the maximum allowed speed of the motor. If the slope of a bezier curve is greater than this maximum value, it is invalid
        float? maximumSpeed = null;

        MovementAnimationTrack movementTrack = animationTrack as MovementAnimationTrack;
        if(movementTrack != null && movementTrack.parentDimensionalTrack == null) //only calculate if the track is not a sub track of a dimenion track
        {
            // This is the time the driver needs to move across its whole range, from 0 to 1.
            maximumSpeed = animationTrack.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(new MovementDriverTarget(animationTrack.GetAnimatableDriver(),0f), new MovementDriverTarget(animationTrack.GetAnimatableDriver(), 1f));
        }

        //get the Y axis values to perform vertical drawing, and calculate the vertical range for validity calculations
        Vector2 graphYAxis = (keyframesView as AnimationKeyframesView_Graph).yMinMaxPosition;
        float minMaxDelta = graphYAxis.y - graphYAxis.x;

        float maxValidSlope = 0f;
        bool inValidIfGreaterThan = true;
        if (maximumSpeed != null)
        {
            //horizontal distance covered in the time needed to move from min to max
            float playtimeForFullRange = timeStampView.GetRectTransformPositionFromPlaytime(maximumSpeed.Value, true);

            //if the y axis of the graph is scaled correctly for validity calculation, find how drastically the scale has to change for the graded drawing to be valid
            if (playtimeForFullRange > 0)
            {
                //the valid increase in the slope of the curve is the size of y axis (in unity space) divided by the size of the axis needed to go from 0 to 1 (i.e. from min to max)
                maxValidSlope = minMaxDelta / playtimeForFullRange;
                inValidIfGreaterThan = true;
            }
            else //x axis of graph is scaled so high, that timer calcs return 0
            {
                // A zero width means no slope can be checked, so validity flagging is turned off
                // instead of dividing by zero.
                maxValidSlope = 0f;
                inValidIfGreaterThan = false;
            }
        }
        else
        {
            inValidIfGreaterThan = false;
        }

        //everything needed is in place, so start drawing
        for (int i = 0; i < neededRendererCount; i++)
        {
            instantiatedRenderers[i].maxValidSlope = maxValidSlope;
            instantiatedRenderers[i].invalidIfGreaterThanSlope = inValidIfGreaterThan;
            instantiatedRenderers[i].yMinMax = graphYAxis;

            //keyframes with the chunk of frames
            List<BotKeyframe> chunkOfKeyframe = new List<BotKeyframe>();

            // The loop runs one past the chunk size so each chunk repeats the first keyframe of
            // the next chunk. This keeps the drawn curve continuous across renderers.
            for (int j = 0; j < keyFramesPerRenderer + 1; j++)
            {
                if(j + i * keyFramesPerRenderer >= keyframeCount)
                {
                    break;
                }

                chunkOfKeyframe.Add(animationTrack.keyframes[j + i * keyFramesPerRenderer]);
            }

            // Holds the starting point, then three points per segment: out handle, in handle, and
            // end keyframe. For example, 4 keyframes give 3 * 3 + 1 = 10 points. A chunk with a
            // single keyframe gives a single point and no curve.
            Vector2[] curvePoints = new Vector2[(chunkOfKeyframe.Count - 1) * 3 + 1];

            for (int j = 0; j < chunkOfKeyframe.Count - 1; j++)
            {
                if(j == 0)
                {
                    // Movement is normalized from 0 to 1, so it is scaled by the Y range and
                    // offset by the minimum. This matches GetHandlePosition.
                    curvePoints[0] = new Vector2(timeStampView.GetRectTransformPositionFromFrame(chunkOfKeyframe[j].Frame) + 55f, graphYAxis.x + (chunkOfKeyframe[j] as MovementKeyframe).Movement * minMaxDelta);
                }

                //find the keyPoints and their respective handle values
                curvePoints[j * 3 + 1] = new Vector2(timeStampView.GetRectTransformPositionFromPlaytime(((float)chunkOfKeyframe[j].Frame / animationTrack.parentClip.FPS) + (chunkOfKeyframe[j] as MovementKeyframe).OutTangent.X, true) + 55f,
                    graphYAxis.x + ((chunkOfKeyframe[j] as MovementKeyframe).Movement + (chunkOfKeyframe[j] as MovementKeyframe).OutTangent.Y) * minMaxDelta);

                curvePoints[j * 3 + 2] = new Vector2(timeStampView.GetRectTransformPositionFromPlaytime(((float)chunkOfKeyframe[j + 1].Frame / animationTrack.parentClip.FPS) + (chunkOfKeyframe[j + 1] as MovementKeyframe).InTangent.X, true) + 55f,
                    graphYAxis.x + ((chunkOfKeyframe[j + 1] as MovementKeyframe).Movement + (chunkOfKeyframe[j + 1] as MovementKeyframe).InTangent.Y) * minMaxDelta);

                curvePoints[j * 3 + 3] = new Vector2(timeStampView.GetRectTransformPositionFromFrame(chunkOfKeyframe[j + 1].Frame) + 55f, graphYAxis.x + (chunkOfKeyframe[j + 1] as MovementKeyframe).Movement * minMaxDelta);
            }

            instantiatedRenderers[i].Points = curvePoints;
        }
    }

    public void UpdateColors()
    {
        for (int i = 0; i < instantiatedRenderers.Count; i++)
        {
            instantiatedRenderers[i].color = colors.GetTrackColorsForTrack(animationTrack).primary;
        }
    }

    public void Destroy()
    {
        for (int i = 0; i < instantiatedRenderers.Count; i++)
        {
            GameObject.Destroy(instantiatedRenderers[i].gameObject);
        }
    }
}
