// Stand-in for DOTween's Ease and LoopType enums (DG.Tweening), plus the PathCore namespace the code imports.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>Nothing is used from this namespace; a type keeps its `using` valid.</summary>
    public static class PathCorePlaceholder
    {
    }
}
