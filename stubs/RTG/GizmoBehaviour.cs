// Stand-in for RTG's GizmoBehaviour: the base of what is attached to a Gizmo, with the drag hooks.
namespace RTG
{
    public abstract class GizmoBehaviour
    {
        public Gizmo Gizmo { get; internal set; }

        public virtual bool OnGizmoCanBeginDrag(int handleId)
        {
            return true;
        }

        public virtual void OnGizmoDragBegin(int handleId)
        {
        }

        public virtual void OnGizmoDragUpdate(int handleId)
        {
        }

        public virtual void OnGizmoDragEnd(int handleId)
        {
        }
    }
}
