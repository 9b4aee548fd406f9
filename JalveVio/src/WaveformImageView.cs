/*
 * Draws the waveform of one audio keyframe into a texture on a RawImage, rebuilding only the part
 * of the audio that is visible in the timeline. SetData runs once: it splits the clip into
 * per-channel absolute amplitudes, scales them by the loudest value in a 2048-column reduction of
 * the whole clip, and builds the first texture. Each LateUpdate reads the visible time range from
 * the TimeStampView, limits the keyframe's span by the clip's duration and the next keyframe,
 * sizes and places this RectTransform over the visible part of the viewport, and rebuilds the
 * texture when the visible range, the keyframe's frame or the next keyframe changes.
 * minimizeChannels averages runs of samples into columns, and MinimizeAndBuildTexture turns
 * columns into pixel bars mirrored about the image's centre line.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image-based waveform display
/// adapted to render only on screen waveform of very large audio clips
/// use SetData() after setting the audio clip directly - this relys on the TimeStampView for scaling info
/// </summary>
public class WaveformImageView : MonoBehaviour {

    [SerializeField] private RawImage targetImage;
    [SerializeField] private TimeStampView timeStampView;
    [SerializeField] private RectTransform viewPortRect;


    /// <summary>
    /// built is set only at the end of a successful SetData; until then LateUpdate does nothing,
    /// and after it SetData returns immediately.
    /// </summary>
    private bool isStereo;
    private bool built;

    /// <summary>
    /// Per-channel absolute sample values, divided by the peak in SetData; rightData stays all zero
    /// for mono clips.
    /// </summary>
    private float[] leftData;
    private float[] rightData;
    private int channelSampleCount;

    /// <summary>
    /// Visible time range in seconds the texture was last built for: x is the start, y the end.
    /// </summary>
    private Vector2 lastOnScreenPosition;

    const int PIXELS_X = 2048; //new texture x axis size
    const int PIXELS_Y = 256; //new texture y axis size (must be multiple of 2 for stereo)
    private AudioKeyframe associatedKeyframe;

    private Texture2D texture;
    /// <summary>
    /// offColor is fully transparent and hides the image while the keyframe is off screen; onColor
    /// is the image's color when SetData ran, used to show it again.
    /// </summary>
    private Color offColor;
    private Color onColor;

    public void SetData(AudioClip audioClip, AudioKeyframe associatedKeyframe) {
        //only deal with mono and stereo audio files
        if(built)
            return;
        // The colors and keyframe are stored before the clip checks, so a null or multichannel
        // clip still leaves them set while built stays false.
        onColor = targetImage.color;
        offColor = new Color(0, 0, 0, 0);
        this.associatedKeyframe = associatedKeyframe;
        if(audioClip == null)
            return;
        if(audioClip.channels > 2)
            return;
        // Interleaved sample count over all channels, rounded up to an even number so stereo pairs
        // split evenly.
        int sampleCount = Mathf.CeilToInt(audioClip.samples * audioClip.channels); 
        if(sampleCount % 2 != 0) {
            sampleCount++;
        }
        if(sampleCount <= 0)
            return;
        float[] samples = new float[sampleCount];
        audioClip.GetData(samples, 0);

        // Stereo halves the interleaved count to get samples per channel; mono keeps it.
        channelSampleCount = (audioClip.channels == 2) ? sampleCount / 2 : sampleCount;
        leftData = new float[channelSampleCount];
        rightData = new float[channelSampleCount];
        if(audioClip.channels == 2) {
            isStereo = true;
            for(int sampleIndex = 0; sampleIndex < sampleCount; sampleIndex += 2) {
                // Interleaved data has left on even and right on odd indices; only magnitudes are
                // kept.
                leftData[sampleIndex / 2] = Mathf.Abs(samples[sampleIndex]);
                rightData[sampleIndex / 2] = Mathf.Abs(samples[sampleIndex + 1]);
            }
        } else {
            isStereo = false;
            for(int sampleIndex = 0; sampleIndex < samples.Length; sampleIndex++) {
                leftData[sampleIndex] = Mathf.Abs(samples[sampleIndex]);
            }
        }
        float[] minimizedLeftChannelData = new float[PIXELS_X];
        float[] minimizedRightChannelData = new float[PIXELS_X];

        // Reduces the whole clip to PIXELS_X columns just to find the peak; it reads the raw
        // magnitudes because normalisation comes after.
        minimizeChannels(minimizedLeftChannelData, minimizedRightChannelData, PIXELS_X, 0, channelSampleCount);

        //find new max volume
        float maxVolume = 0;
        for(int vertIndex = 0; vertIndex < PIXELS_X; vertIndex++) {
            if(minimizedLeftChannelData[vertIndex] > maxVolume)
                maxVolume = minimizedLeftChannelData[vertIndex];
            if(isStereo)
                if(minimizedRightChannelData[vertIndex] > maxVolume)
                    maxVolume = minimizedRightChannelData[vertIndex];
        }

        //adjust all volumes based on max volume
        for(int sampleIndex = 0; sampleIndex < channelSampleCount; sampleIndex++) {
            // Divides by the peak of column averages rather than of single samples, so single
            // samples can end above 1; e.g. peak 0.5 turns a sample of 0.8 into 1.6, which simply
            // fills its whole column when drawn.
            leftData[sampleIndex] = (leftData[sampleIndex] / maxVolume);
            if(isStereo)
                rightData[sampleIndex] = (rightData[sampleIndex] / maxVolume);
        }

        // Records the visible range first, since MinimizeAndBuildTexture draws only the part
        // inside it.
        lastOnScreenPosition = timeStampView.GetExactOnScreenTimeRange();

        MinimizeAndBuildTexture(PIXELS_X);
        built = true;
    }

    private void minimizeChannels(float[] leftDataTarget, float[] rightDataTarget, int dataTargetSampleCount, int startingSample, int endSample) {
        float currentLeftSum = 0;
        float currentRightSum = 0;
        // Reads the leftData and rightData fields between startingSample and endSample and writes
        // averages into the target arrays.
        int samplesToCollapse = endSample - startingSample;

        int baseCollapseCount = Mathf.FloorToInt((float)(samplesToCollapse) / (float)dataTargetSampleCount);

        //to make the size work, we will sometimes collapse an extra sample
        int leftoverCollapses = samplesToCollapse - (baseCollapseCount * dataTargetSampleCount);

        int targetSampleIndex = 0;
        int currentSourceSampleCount = 0;
        for(int i = startingSample; i < endSample; ++i) {
            //if we have collapsed all samples we should, set the new sample and reset state
            if(((leftoverCollapses > 0) && currentSourceSampleCount == baseCollapseCount + 1) ||
                ((leftoverCollapses == 0) && currentSourceSampleCount == baseCollapseCount)) {
                leftDataTarget[targetSampleIndex] = currentLeftSum / (float)currentSourceSampleCount;
                if(isStereo)
                    rightDataTarget[targetSampleIndex] = currentRightSum / (float)currentSourceSampleCount;

                currentSourceSampleCount = 0;
                ++targetSampleIndex;
                currentLeftSum = 0;
                currentRightSum = 0;
                if(leftoverCollapses > 0)
                    --leftoverCollapses;
            }

            currentLeftSum += leftData[i];
            if(isStereo)
                currentRightSum += rightData[i];
            ++currentSourceSampleCount;
        }
    }

    /// <summary>
    /// Creates a texture from the on screen part of the samples.
    /// For stereo, draws top half as the right channel and bottom half is left channel
    /// Works for mono as well
    /// </summary>
    /// <param name="totalSamples">The output texture width, in pixels</param>
    private void MinimizeAndBuildTexture(int totalSamples) {

        //collapse the data down to the desired number of samples
        float[] minimizedLeftChannelData = new float[totalSamples];
        float[] minimizedRightChannelData = new float[totalSamples];

        // Keyframe start in seconds is its frame divided by the clip's FPS; its length is added as
        // seconds to get the end.
        float audioClipTime = (float)associatedKeyframe.Frame / (float)associatedKeyframe.animationTrack.parentClip.FPS;
        float audioClipEndTime = audioClipTime + (float)associatedKeyframe.length;
        // Nothing is drawn, and the existing texture is kept, if the keyframe begins after the
        // visible end or ends before the visible start.
        if(lastOnScreenPosition.y < audioClipTime)
            return;
        if(lastOnScreenPosition.x > audioClipEndTime)
            return;
        
        int startSampleIndex = 0;
        // If the keyframe starts left of the view, the first sample is at the same fraction of the
        // audio as the view start is of the keyframe's span; e.g. a keyframe over 2–6 s with the
        // view starting at 3 s gives 0.25, so drawing starts a quarter of the way into the
        // samples.
        if(audioClipTime < lastOnScreenPosition.x) {
            float pixelTime = Mathf.InverseLerp(audioClipTime, audioClipEndTime, lastOnScreenPosition.x);
            startSampleIndex = Mathf.FloorToInt(channelSampleCount * pixelTime);
        }

        float maxAudioTime = audioClipEndTime;

        // Audio is cut off where the next keyframe on the same track begins.
        var nextKeyframe = associatedKeyframe.animationTrack.GetKeyframeAfterKeyframe(associatedKeyframe);
        
        if(nextKeyframe != null) {
            if((float)nextKeyframe.Frame / (float)associatedKeyframe.animationTrack.parentClip.FPS < maxAudioTime) {
                maxAudioTime = (float)nextKeyframe.Frame / (float)associatedKeyframe.animationTrack.parentClip.FPS;
            }
        }

        // When the view reaches past the clip's end, the end time is capped at the clip's
        // duration; otherwise it is capped at the view's end.
        if(maxAudioTime > associatedKeyframe.animationTrack.parentClip.DurationInSeconds && lastOnScreenPosition.y >= associatedKeyframe.animationTrack.parentClip.DurationInSeconds) {
            maxAudioTime = associatedKeyframe.animationTrack.parentClip.DurationInSeconds;
        } else if(maxAudioTime > lastOnScreenPosition.y) {
            maxAudioTime = lastOnScreenPosition.y;
        }

        float finalTimePercentage = Mathf.InverseLerp(audioClipTime, audioClipEndTime, maxAudioTime);
        // Maps the end time to a sample index with the same proportion used for the start.
        int endSampleIndex = Mathf.FloorToInt(channelSampleCount * finalTimePercentage);

        minimizeChannels(minimizedLeftChannelData, minimizedRightChannelData, totalSamples, startSampleIndex, endSampleIndex);

        // A new texture is made only when the column count changes, and the old one is destroyed
        // so it is not left allocated.
        if(texture == null || texture.width != totalSamples) {
            if(texture != null)
                Destroy(texture);
            texture = new Texture2D(totalSamples, PIXELS_Y, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            targetImage.texture = texture;
        }

        //fill the pixels of the texture
        Color white = Color.white;
        Color transparent = new Color(1f, 1f, 1f, 0f);
        Color[] pixels = new Color[totalSamples * PIXELS_Y];

        // Each half of the image gets PIXELS_Y / 2 rows.
        int channelResolution = PIXELS_Y / 2;

        int index = 0;
        int valueStep = 0;
        int modifyingValue = Mathf.RoundToInt(channelResolution);
        bool countingDown = true;
        // SetPixels fills rows from the bottom up, so the lower half is drawn first from the right
        // channel (left for mono) with the row threshold falling from 1 toward the centre line,
        // then the upper half from the left channel with it rising again, giving bars that grow
        // outward from the middle.
        float[] dataToIterate = isStereo ? minimizedRightChannelData : minimizedLeftChannelData;

        for(int pixelIndex = 0; pixelIndex < totalSamples * PIXELS_Y; pixelIndex++) {
            // A pixel lights when its row threshold is at or below the column's value; a value of
            // 0.5 lights the rows whose modifyingValue is 64 or less in each half.
            Color colorToAdd = (((float)modifyingValue / (float)channelResolution) <= dataToIterate[index]) ?
                        white : transparent;

            pixels[pixelIndex] = colorToAdd;
            ++index;
            if(index >= totalSamples) {
                index = 0;
                if(countingDown)
                    --modifyingValue;
                else
                    ++modifyingValue;
                // At the centre line the source switches to the left channel and the threshold
                // starts counting back up for the upper half.
                if(modifyingValue == 0) {
                    dataToIterate = minimizedLeftChannelData;
                    countingDown = false;
                }
            }
        }

        //update the texture
        texture.SetPixels(pixels);
        texture.Apply();
    }

    /// <summary>
    /// Both start at -1 so the first LateUpdate compares against values no keyframe has.
    /// </summary>
    private int lastFrame = -1;
    private int nextFrame = -1;

    private void LateUpdate() {
        if(!built)
            return;

        Vector2 currentPosition = timeStampView.GetExactOnScreenTimeRange();
        float audioClipTime = (float)associatedKeyframe.Frame / (float)associatedKeyframe.animationTrack.parentClip.FPS;
        float audioClipTimeEnd = audioClipTime + associatedKeyframe.length;

        // LateUpdate caps the end at the clip's duration up front, unlike MinimizeAndBuildTexture,
        // which caps it by the visible range.
        if(audioClipTimeEnd > associatedKeyframe.animationTrack.parentClip.DurationInSeconds) {
            audioClipTimeEnd = associatedKeyframe.animationTrack.parentClip.DurationInSeconds;
        }

        var nextKeyframe = associatedKeyframe.animationTrack.GetKeyframeAfterKeyframe(associatedKeyframe);
        bool nextKeyframeChanged = false;

        if(nextKeyframe != null) {
            // A moved or newly added next keyframe changes where the audio is cut, so it forces a
            // rebuild below.
            if(nextKeyframe.Frame != nextFrame) {
                nextKeyframeChanged = true;
                nextFrame = nextKeyframe.Frame;
            }
            if((float)nextKeyframe.Frame / (float)associatedKeyframe.animationTrack.parentClip.FPS < audioClipTimeEnd) {
                audioClipTimeEnd = (float)nextKeyframe.Frame / (float)associatedKeyframe.animationTrack.parentClip.FPS;
            }
        } else {
            nextFrame = -1;
        }

        //if we're off the right or left of the current viewport turn this off
        if(audioClipTime >= currentPosition.y || audioClipTimeEnd <= currentPosition.x) {
            // Hidden by a transparent color rather than by disabling, so LateUpdate keeps running
            // and can show it again.
            targetImage.color = offColor;
            return;
        } else {
            targetImage.color = onColor;
        }

        //set full size by default
        (transform as RectTransform).offsetMin = Vector2.zero;
        (transform as RectTransform).offsetMax = Vector2.zero;

        //this gets us our pixel scale
        Vector2 viewPortSize = viewPortRect.GetSize(CoordinateSystem.WorldSpace);

        // Share of the viewport width the visible audio covers; it scales the texture width so
        // pixel density stays near PIXELS_X across the viewport.
        float finalAudioClipWidthRatio = 0;

        if(audioClipTime >= currentPosition.x &&
            audioClipTimeEnd <= currentPosition.y) {

            //whole thing is on screen 
            (transform as RectTransform).anchoredPosition = Vector2.zero;
            // Uses this rect's own width after the offsets above made it fill its parent.
            finalAudioClipWidthRatio = (transform as RectTransform).GetSize(CoordinateSystem.WorldSpace).x / viewPortSize.x;

        } else if(audioClipTime < currentPosition.x &&
            audioClipTimeEnd <= currentPosition.y) {

            //the left edge is off the leftside
            Vector2 viewPortPos = viewPortRect.GetPosition(CoordinateSystem.WorldSpace);
            (transform as RectTransform).SetPositionX(viewPortPos.x, CoordinateSystem.WorldSpace);
            (transform as RectTransform).anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, 0);
            // Example: view 10–20 s and audio ending at 15 s gives (15 - 10) / 10 = 0.5, so the
            // rect is half the viewport wide and aligned to its left edge.
            float fullWidth = currentPosition.y - currentPosition.x;
            float percentOfCurrentViewShown = audioClipTimeEnd - currentPosition.x;
            float percentOfFullWidth = percentOfCurrentViewShown / fullWidth;
            float width = viewPortSize.x * percentOfFullWidth;
            (transform as RectTransform).SetWidth(width, CoordinateSystem.WorldSpace);
            finalAudioClipWidthRatio = width / viewPortSize.x;

        } else if(audioClipTime >= currentPosition.x &&
            audioClipTimeEnd > currentPosition.y) {

            //the right edge is off the rightside
            (transform as RectTransform).anchoredPosition = Vector2.zero;
            // Example: view 10–20 s and audio starting at 12 s gives 1 - 2 / 10 = 0.8 of the
            // viewport width.
            float fullWidth = currentPosition.y - currentPosition.x;
            float percentOfCurrentViewShown = audioClipTime - currentPosition.x;
            float percentOfFullWidth = 1f - percentOfCurrentViewShown / fullWidth;
            float width = viewPortSize.x * percentOfFullWidth;
            (transform as RectTransform).SetWidth(width, CoordinateSystem.WorldSpace);
            finalAudioClipWidthRatio = width / viewPortSize.x;

        } else {

            //both edges are off screen
            Vector2 currentPos = viewPortRect.GetPosition(CoordinateSystem.WorldSpace);
            (transform as RectTransform).SetPositionX(currentPos.x, CoordinateSystem.WorldSpace);
            (transform as RectTransform).SetWidth(viewPortSize.x, CoordinateSystem.WorldSpace);
            // The audio spans the whole view, so the rect matches the viewport exactly.
            finalAudioClipWidthRatio = 1f;
        }

        // Rebuilds only when the view range, the keyframe's frame or the next keyframe changed;
        // e.g. a ratio of 0.5 builds a 1024-column texture.
        if(!Mathf.Approximately(currentPosition.x, lastOnScreenPosition.x) ||
            !Mathf.Approximately(currentPosition.y, lastOnScreenPosition.y) ||
            associatedKeyframe.Frame != lastFrame ||
            nextKeyframeChanged) {
            lastOnScreenPosition = currentPosition;
            lastFrame = associatedKeyframe.Frame;
            MinimizeAndBuildTexture(Mathf.RoundToInt((float)PIXELS_X * finalAudioClipWidthRatio));
        }
    }
}
