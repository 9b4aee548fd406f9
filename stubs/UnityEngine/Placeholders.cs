// Stand-in for Unity namespaces the code imports but takes nothing from (UnityEngine.Rendering, .Animations, .Experimental.GlobalIllumination) and for UnityEngine.GraphicsBuffer (imported with `using static`).
namespace UnityEngine
{
    public sealed class GraphicsBuffer
    {
    }
}

namespace UnityEngine.Rendering
{
    public static class RenderingPlaceholder
    {
    }
}

namespace UnityEngine.Animations
{
    public static class AnimationsPlaceholder
    {
    }
}

namespace UnityEngine.Experimental.GlobalIllumination
{
    public static class GlobalIlluminationPlaceholder
    {
    }
}
