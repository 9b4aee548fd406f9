using JalveVio.Bottango.Articulation;

/// <summary>
/// Converts frame numbers of the selected clip to and from timecode text: "MM:SS:FF" short and
/// "HH:MM:SS:FF" long. Without a selected clip 30 frames per second are assumed.
/// </summary>
public static class TimecodeTextHelper
{
    public static string FramesToString(int frames)
    {
        int fps = Fps();
        return string.Format("{0:00}:{1:00}:{2:00}", frames / fps / 60, frames / fps % 60, frames % fps);
    }

    public static string FramesToLongString(int frames)
    {
        int fps = Fps();
        return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", frames / fps / 3600, frames / fps / 60 % 60, frames / fps % 60, frames % fps);
    }

    /// <summary>
    /// Reads "[[HH:]MM:]SS:FF". A lone number is a frame count when singleNumberIsFrames is set,
    /// and seconds otherwise. Negative results fail.
    /// </summary>
    public static bool TryParseStringToFrames(string text, bool singleNumberIsFrames, out int frames)
    {
        frames = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        string[] parts = text.Trim().Split(':');
        if (parts.Length > 4)
        {
            return false;
        }
        int fps = Fps();
        int[] unitFrames = { 1, fps, fps * 60, fps * 3600 };
        int offset = parts.Length == 1 && !singleNumberIsFrames ? 1 : 0;
        for (int i = 0; i < parts.Length; i++)
        {
            int value;
            if (!int.TryParse(parts[parts.Length - 1 - i], out value) || value < 0)
            {
                frames = 0;
                return false;
            }
            frames += value * unitFrames[i + offset];
        }
        return true;
    }

    private static int Fps()
    {
        AnimationManager manager = AnimationManager.Instance;
        if (manager != null && manager.selectedAnimationClip != null && manager.selectedAnimationClip.FPS > 0)
        {
            return manager.selectedAnimationClip.FPS;
        }
        return 30;
    }
}
