/// <summary>
/// Float comparisons with a tolerance suited to values shown in the UI.
/// </summary>
public static class MathfExtensions
{
    private const float TOLERANCE = 0.0001f;

    public static bool Approximately(float a, float b)
    {
        return System.Math.Abs(a - b) < TOLERANCE;
    }
}
