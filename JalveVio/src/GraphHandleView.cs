/*
 * Manages the in- and out-tangent handles and their connecting lines for one movement keyframe on
 * the graph view. It is a plain class, so the owner must call Update and Destroy itself. Update
 * creates the handles and lines on first use by cloning the templates under the template's parent.
 * It then shows or hides each side by handle type and by whether the keyframe is first or last on
 * its track, and finally positions them. Destroy dereferences all four objects, so Update must
 * have run at least once before it.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango.UI;
using UnityEngine.UI.Extensions;

public class GraphHandleView
{
    public AnimationKeyframesView_Graph graphView;
    public MovementKeyframe keyframe;
    public KeyframeHandle handleIn;
    public KeyframeHandle handleOut;

    public UILineRenderer lineRendererIn;
    public UILineRenderer lineRendererOut;
    public UILineRenderer handleLineRendererTemplate;
    public KeyframeHandle handleTemplate;

    public TimeStampView timeStampView;

    /// <summary>
    /// Only stores references; no scene objects exist until the first Update.
    /// </summary>
    public GraphHandleView(MovementKeyframe keyframe, AnimationKeyframesView_Graph graphView, TimeStampView timeStampView, UILineRenderer lineTemplate, KeyframeHandle handleTemplate)
    {
        this.keyframe = keyframe;
        this.graphView = graphView;
        this.timeStampView = timeStampView;
        handleLineRendererTemplate = lineTemplate;
        this.handleTemplate = handleTemplate;
    }

    public void Destroy()
    {
        GameObject.Destroy(handleIn.gameObject);
        GameObject.Destroy(handleOut.gameObject);

        GameObject.Destroy(lineRendererIn.gameObject);
        GameObject.Destroy(lineRendererOut.gameObject);
    }

    public void Update()
    {
        if(handleIn == null)
        {
            // The clone is told its keyframe and which side it is, so KeyframeHandle can pass both
            // to the graph view when it is dragged.
            handleIn = GameObject.Instantiate(handleTemplate, handleTemplate.transform.parent);
            handleIn.keyframe = keyframe;
            handleIn.inTangent = true;

            lineRendererIn = GameObject.Instantiate(handleLineRendererTemplate, handleLineRendererTemplate.transform.parent);
        }

        if (handleOut == null)
        {
            handleOut = GameObject.Instantiate(handleTemplate, handleTemplate.transform.parent);
            handleOut.keyframe = keyframe;
            handleOut.inTangent = false;

            lineRendererOut = GameObject.Instantiate(handleLineRendererTemplate, handleLineRendererTemplate.transform.parent);
        }



        // LinearBoth hides everything and returns before any positioning. LinearIn hides the in
        // side, LinearOut hides the out side, and any other type shows both.
        if (keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
        {
            handleIn.gameObject.SetActive(false);
            handleOut.gameObject.SetActive(false);

            lineRendererIn.gameObject.SetActive(false);
            lineRendererOut.gameObject.SetActive(false);

            return;
        }
        else if(keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearIn)
        {
            handleIn.gameObject.SetActive(false);
            handleOut.gameObject.SetActive(true);

            lineRendererIn.gameObject.SetActive(false);
            lineRendererOut.gameObject.SetActive(true);
        }
        else if (keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearOut)
        {
            handleIn.gameObject.SetActive(true);
            handleOut.gameObject.SetActive(false);

            lineRendererIn.gameObject.SetActive(true);
            lineRendererOut.gameObject.SetActive(false);
        }
        else
        {
            handleIn.gameObject.SetActive(true);
            handleOut.gameObject.SetActive(true);

            lineRendererIn.gameObject.SetActive(true);
            lineRendererOut.gameObject.SetActive(true);
        }

        // These checks run after the handle-type branch and override it, so a track's only
        // keyframe shows neither handle.
        if (keyframe.animationTrack.KeyframeIsFirstKeyframe(keyframe))
        {
            handleIn.gameObject.SetActive(false);
            lineRendererIn.gameObject.SetActive(false);
        }

        if (keyframe.animationTrack.KeyframeIsLastKeyframe(keyframe))
        {
            handleOut.gameObject.SetActive(false);
            lineRendererOut.gameObject.SetActive(false);
        }

        // Each line is drawn from the keyframe's graph position to its handle. Positioning depends
        // only on HandleType, so handles hidden as first or last keyframe are still moved.
        Vector2 keyFramePosition = graphView.GetKeyframePosition(keyframe);


        //Actually draw the handles
        if(handleIn != null && keyframe.HandleType != MovementKeyframe.KeyframeHandleType.LinearIn)
        {
            (handleIn.transform as RectTransform).anchoredPosition = GetHandlePosition(keyframe, true);

            //update linerenderers
            lineRendererIn.Points = new Vector2[2];
            lineRendererIn.Points[0] = keyFramePosition;
            lineRendererIn.Points[1] = (handleIn.transform as RectTransform).anchoredPosition;
        }

        if (handleOut != null && keyframe.HandleType != MovementKeyframe.KeyframeHandleType.LinearOut)
        {
            (handleOut.transform as RectTransform).anchoredPosition = GetHandlePosition(keyframe, false);

            //update linerenderers
            lineRendererOut.Points = new Vector2[2];
            lineRendererOut.Points[0] = keyFramePosition;
            lineRendererOut.Points[1] = (handleOut.transform as RectTransform).anchoredPosition;
        }
    }

    /// <summary>
    /// x is the keyframe's time in seconds plus the tangent's X, converted to a rect position, plus
    /// the same 55 offset the track lines use. y is the normalized Movement plus the tangent's Y,
    /// mapped into the graph's y range.
    /// </summary>
    public virtual Vector2 GetHandlePosition(BotKeyframe keyframe, bool inTangent)
    {
        MovementKeyframe movementKeyframe = keyframe as MovementKeyframe;
        float keyframePlaytime = (float)keyframe.Frame / keyframe.animationTrack.parentClip.FPS;
        // Dividing by this scale equals multiplying by the range. Example: yMin 10, yMax 210,
        // Movement 0.5, tangent Y 0.1 gives 0.6 × 200 + 10 = 130.
        float positionScaling = 1f / (graphView.yMinMaxPosition.y - graphView.yMinMaxPosition.x);
        if (inTangent)
        {
            float xPosition =  timeStampView.GetRectTransformPositionFromPlaytime(keyframePlaytime + movementKeyframe.InTangent.X, true);
            float yPosition = (movementKeyframe.Movement + movementKeyframe.InTangent.Y) / positionScaling + graphView.yMinMaxPosition.x;

            return new Vector2(xPosition + 55f, yPosition);
        }
        else
        {
            float xPosition = timeStampView.GetRectTransformPositionFromPlaytime(keyframePlaytime + movementKeyframe.OutTangent.X, true);
            float yPosition = (movementKeyframe.Movement + movementKeyframe.OutTangent.Y) / positionScaling + graphView.yMinMaxPosition.x;

            return new Vector2(xPosition + 55f, yPosition);
        }
    }
}
