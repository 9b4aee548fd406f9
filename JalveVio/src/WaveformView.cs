/*
 * A UI Graphic that draws a waveform as a mesh rather than a texture. SetWaveformData reads a
 * leading fraction of an audio clip, picks evenly spaced single samples per channel, scales each
 * channel's magnitudes to 0..1 against that channel's own peak, and stores them as points with x
 * running from 0 to 1, negating the right channel. OnPopulateMesh turns each left/right point pair
 * into two vertices and joins neighbouring pairs with two triangles, so stereo appears as mirrored
 * halves around the vertical middle and mono as one shape rising from the bottom edge. Changing
 * the texture, resizing the rect or setting new data marks the mesh and material dirty so Unity
 * rebuilds them.
 */
using JalveVio.Core;
using UnityEngine;
using UnityEngine.UI;

public class WaveformView : MaskableGraphic {
    [SerializeField] Texture m_Texture;
    /// <summary>
    /// Empty until data is set, so OnPopulateMesh draws nothing before then.
    /// </summary>
    private Vector2[] pointsLeft = new Vector2[0];
    private Vector2[] pointsRight = new Vector2[0];

    private bool isStereo = false;

    public Texture texture {
        get => m_Texture;
        set {
            if (m_Texture == value)
                return;

            m_Texture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }

    public override Texture mainTexture {
        get {
            // Falls back to the built-in white texture when none is assigned.
            return m_Texture == null ? s_WhiteTexture : m_Texture;
        }
    }

    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void SetWaveformData(AudioClip audioClip, int resolution, float percentToRender) {
        if (audioClip == null)
            return;
        if (audioClip.channels > 2)
            return;
        if (percentToRender <= 0)
            return;

        // Point count is scaled by the fraction to render and kept at 2 or more, the least the
        // mesh needs; e.g. 500 at 0.3 gives 150.
        resolution = Mathf.Max(2, Mathf.RoundToInt(resolution * percentToRender));

        // Counts interleaved samples over all channels, so for stereo the fraction still applies
        // to time.
        int sampleCount = Mathf.CeilToInt(audioClip.samples * audioClip.channels * percentToRender);
        if (sampleCount % 2 != 0) {
            sampleCount++;
        }
        if (sampleCount <= 0)
            return;
        float[] samples = new float[sampleCount];
        audioClip.GetData(samples, 0);

        
        // Half the interleaved count is used as the per-channel size for stereo; mono keeps every
        // sample in leftData.
        int channelSampleCount = sampleCount / 2;
        float[] leftData = new float[(audioClip.channels == 2) ? channelSampleCount : sampleCount];
        float[] rightData = new float[channelSampleCount];
        if(audioClip.channels == 2) {
            isStereo = true;
            for (int sampleIndex = 0; sampleIndex < sampleCount; sampleIndex += 2) {
                leftData[sampleIndex / 2] = samples[sampleIndex];
                rightData[sampleIndex / 2] = samples[sampleIndex + 1];
            }
        } else {
            isStereo = false;
            for (int sampleIndex = 0; sampleIndex < samples.Length; sampleIndex++) {
                leftData[sampleIndex] = samples[sampleIndex];
            }
        }

        float[] minimizedLeftData = new float[resolution];
        float[] minimizedRightData = new float[resolution];

        // Integer step between sampled points; e.g. 44100 mono samples at 100 points gives 441, so
        // point i reads sample i * 441. With fewer samples than points the step is 0 and every
        // point reads the first sample.
        int originalSampleStep = sampleCount / resolution;
        if(audioClip.channels == 2)
            originalSampleStep = channelSampleCount / resolution;

        float leftMaxValue = 0, rightMaxValue = 0;

        for(int pointIndex = 0; pointIndex < resolution; pointIndex++) {
            minimizedLeftData[pointIndex] = leftData[pointIndex * originalSampleStep];
            if(Mathf.Abs(minimizedLeftData[pointIndex]) > leftMaxValue)
                leftMaxValue = Mathf.Abs(minimizedLeftData[pointIndex]);
            if(audioClip.channels == 2) {
                minimizedRightData[pointIndex] = rightData[pointIndex * originalSampleStep];
                if (Mathf.Abs(minimizedRightData[pointIndex]) > rightMaxValue)
                    rightMaxValue = Mathf.Abs(minimizedRightData[pointIndex]);
            }
        }


        pointsLeft = new Vector2[resolution];
        pointsRight = new Vector2[resolution];
        //now make our normalized points
        for(int pointIndex = 0; pointIndex < resolution; pointIndex++) {
            // Each channel is scaled by its own peak; Mathf.InverseLerp returns 0 when the peak is
            // 0, so a silent channel lies flat.
            float leftYValue = Mathf.InverseLerp(0, leftMaxValue, Mathf.Abs(minimizedLeftData[pointIndex]));
            // Resolution is at least 2, so x runs evenly from 0 to 1 without dividing by zero.
            float xValue = pointIndex / (resolution - 1f);
            pointsLeft[pointIndex] = new Vector2(xValue, leftYValue);

            if(audioClip.channels == 2) {
                // Negated so the right channel extends below the baseline that the left channel
                // rises from.
                float rightYValue = Mathf.InverseLerp(0, rightMaxValue, Mathf.Abs(minimizedRightData[pointIndex])) * -1;
                xValue = pointIndex / (resolution - 1f);
                pointsRight[pointIndex] = new Vector2(xValue, rightYValue);
            } else {
                pointsRight[pointIndex] = new Vector2(xValue, 0);
            }
        }
        SetVerticesDirty();
        SetMaterialDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        if (pointsLeft.Length < 2 || pointsRight.Length < 2)
            return;
        float width = (transform as RectTransform).rect.width;
        float height = (transform as RectTransform).rect.height;

        float leftYOffset = 0;
        float heightRatio = 1f;
        float bottomOffset = 0;

        // In stereo each channel gets half the height and the baseline moves to the middle; in
        // mono the left channel rises from the bottom and the right points sit on it.
        if (isStereo) {
            leftYOffset = 0.5f;
            heightRatio = 2;
            bottomOffset = height/2;
        }

        for (int pointIndex = 0; pointIndex < pointsLeft.Length; pointIndex++) {
            {
                UIVertex upVertex = new UIVertex();
                upVertex.color = color;

                float yPos = pointsLeft[pointIndex].y * height / heightRatio + bottomOffset;
                upVertex.position = new Vector3(pointsLeft[pointIndex].x * width, yPos, 0);
                upVertex.uv0 = new Vector2(pointsLeft[pointIndex].x, pointsLeft[pointIndex].y + leftYOffset);
                vh.AddVert(upVertex);
            }
            {
                UIVertex downVertex = new UIVertex();
                downVertex.color = color;
                float yPos = pointsRight[pointIndex].y * height / heightRatio + bottomOffset;
                downVertex.position = new Vector3(pointsRight[pointIndex].x * width, yPos, 0);
                downVertex.uv0 = new Vector2(pointsRight[pointIndex].x, pointsRight[pointIndex].y + leftYOffset);
                vh.AddVert(downVertex);
            }

            // From the second pair on, the last four vertices are the previous top and bottom and
            // the current top and bottom, joined into two triangles filling the strip between
            // columns.
            if (pointIndex != 0) {
                int currentVerticeCount = vh.currentVertCount;

                //first traingle, counter-clockwise
                vh.AddTriangle(currentVerticeCount - 4, currentVerticeCount - 3, currentVerticeCount - 2);

                //second traingle, counter-clockwise
                vh.AddTriangle(currentVerticeCount - 3, currentVerticeCount - 2, currentVerticeCount - 1);
            }
        }
    }
}
