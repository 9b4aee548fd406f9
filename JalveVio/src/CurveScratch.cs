/*
 * Builds a curve-fitting preview on any frame where rebuild is set. It reads the anchored
 * positions of pointsParent's children and fills each segment with straight-line samples. It then
 * thins those samples with Ramer–Douglas–Peucker reduction, marks each reduced point with a clone
 * of a template, and fits cubic Béziers that are shown as coloured line renderers. Clones from the
 * previous build are destroyed first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using burningmime.curves;

public class CurveScratch : MonoBehaviour
{
    public float reduceError = 1f;
    public float curveFitError = 1f;

    public Transform pointsParent;

    public GameObject reducedPointTemplate;
    private List<GameObject> spawnedReduced = new List<GameObject>();

    public UILineRenderer lineRendererTemplate;
    private List<GameObject> spawnedLineRenderers = new List<GameObject>();

    public List<Color> colors = new List<Color>();
    private int colorIndex = 0;

    public UILineRenderer lotsOfPointsViz;

    public bool reduce;
    public bool rebuild;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Each frame returns here until rebuild is set, and the flag is cleared at the end of this
        // method, so each request runs once.
        if (!rebuild)
        {
            return;
        }

        //clean up old
        for (int i = 0; i < spawnedReduced.Count; i++)
        {
            Destroy(spawnedReduced[i]);
        }
        for (int i = 0; i < spawnedLineRenderers.Count; i++)
        {
            Destroy(spawnedLineRenderers[i]);
        }
        // New lists drop the references to the objects just queued for destruction, so they are
        // not destroyed again on the next rebuild.
        spawnedReduced = new List<GameObject>();
        spawnedLineRenderers = new List<GameObject>();

        List<RectTransform> pointTransforms = new List<RectTransform>();
        List<Vector2> allPoints = new List<Vector2>();
        // Child order under pointsParent sets the point order and so the curve's direction.
        for (int i = 0; i < pointsParent.childCount; i++)
        {
            pointTransforms.Add(pointsParent.GetChild(i) as RectTransform);
            allPoints.Add(pointTransforms[i].anchoredPosition);
        }

        // Each segment yields 50 samples at t = 0, 0.02 … 0.98, and the final original point is
        // never added. For example, 4 points give 150 samples, and fewer than 2 points give an
        // empty list.
        int bonusPointsPerSegment = 50;
        List<Vector2> allPointsLerped = new List<Vector2>(); //best curve possible based on given points
        for (int i = 0; i < allPoints.Count-1; i++)
        {
            Vector2 first = allPoints[i];
            Vector2 second = allPoints[i + 1];
            for (int j = 0; j < bonusPointsPerSegment; j++)
            {

                allPointsLerped.Add(Vector2.Lerp(first, second, ((float)j / bonusPointsPerSegment)));
            }
        }
        lotsOfPointsViz.Points = allPointsLerped.ToArray();


        // reduceError is the reduction tolerance. Larger values drop more of the near-collinear
        // samples.
        List<Vector2> reducedPoints = CurvePreprocess.RdpReduce(allPointsLerped, reduceError);

        // The template is switched on only while cloning, so the copies start active and the
        // template itself stays hidden.
        reducedPointTemplate.SetActive(true);
        //spawn in some of the reduced points
        foreach (Vector2 vec2 in reducedPoints)
        {
            GameObject go = Instantiate(reducedPointTemplate, reducedPointTemplate.transform.parent);
            (go.transform as RectTransform).anchoredPosition = vec2;
            spawnedReduced.Add(go);
        }
        reducedPointTemplate.SetActive(false);


        // reduce chooses whether the fit uses the reduced points or all dense samples.
        // curveFitError is the fit's error tolerance.
        CubicBezier[] beziers = CurveFit.Fit(reduce ? reducedPoints : allPointsLerped, curveFitError);

        lineRendererTemplate.gameObject.SetActive(true);
        foreach (CubicBezier bezier in beziers)
        {
            GameObject go = GameObject.Instantiate(lineRendererTemplate.gameObject, lineRendererTemplate.transform.parent);
            UILineRenderer lR = go.GetComponent<UILineRenderer>();
            Vector2[] newPoints = new Vector2[] { bezier.p0, bezier.p1, bezier.p2, bezier.p3 };
            lR.Points = newPoints;
            spawnedLineRenderers.Add(go);

            // colorIndex persists across rebuilds and wraps to 0 after the last colour. An empty
            // colors list would make this index out of range.
            lR.color = colors[colorIndex];
            colorIndex++;
            if(colorIndex == colors.Count)
            {
                colorIndex = 0;
            }
        }
        lineRendererTemplate.gameObject.SetActive(false);


        rebuild = false;
    }
}
