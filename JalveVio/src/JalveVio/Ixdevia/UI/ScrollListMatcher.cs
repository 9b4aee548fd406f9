/*
 * Makes the ScrollRect on this object follow another ScrollRect, copying its content size and
 * normalized scroll position on each enabled axis. Instances join ScrollListMatcherOrchestrator in
 * Start and leave it on destroy. The orchestrator calls DoSize and DoScroll and polls ShouldSize
 * and ShouldScroll to decide whether matching is finished.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.GlobalIllumination;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Color = UnityEngine.Color;

namespace JalveVio.Ixdevia.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollListMatcher : MonoBehaviour
    {
        [SerializeField] public ScrollRect target;

        [SerializeField] public bool matchHorizontalScroll;
        [SerializeField] public bool matchVerticalScroll;
        [SerializeField] public bool matchHorizontalSize;
        [SerializeField] public bool matchVerticalSize;

        private ScrollRect follower;

        /// <summary>
        /// Target content size at the last resize; because it starts at zero, any non-zero target
        /// size triggers the first resize.
        /// </summary>
        private Vector2 lastExpressedSize = Vector2.zero;


        void Start()
        {
            follower = GetComponent<ScrollRect>();
            ScrollListMatcherOrchestrator.instance.Register(this, true);
        }

        private void OnDestroy()
        {
            if (ScrollListMatcherOrchestrator.instance != null)
            {
                ScrollListMatcherOrchestrator.instance.Register(this, false);
            }
        }
        public void DoSize()
        {
            // Skips all work while the target content's screen size is unchanged since the last
            // resize, so a resize happens once per change.
            var targetSize = target.content.GetSize(CoordinateSystem.Screen);
            if (targetSize != lastExpressedSize)
            {
                var followerSize = follower.content.GetSize(CoordinateSystem.Screen);
                // Follower content width becomes the target content width minus the target
                // viewport's sizeDelta.x. With content 800 wide and sizeDelta.x of -20, the
                // follower gets 800 + 20 = 820.
                if (matchHorizontalSize)
                {
                    (follower.content.transform as RectTransform).SetSize(
                        new Vector2(targetSize.x + target.viewport.sizeDelta.x*-1, followerSize.y),
                        CoordinateSystem.Screen);
                }
                // Height follows the same rule, keeping the follower width that was read before
                // any horizontal resize above.
                if (matchVerticalSize)
                {
                    (follower.content.transform as RectTransform).SetSize(
                        new Vector2(followerSize.x, targetSize.y + target.viewport.sizeDelta.y * -1),
                        CoordinateSystem.Screen);
                }
                lastExpressedSize = targetSize;
            }
        }

        public void DoScroll()
        {
            if (matchHorizontalScroll)
            {
                follower.normalizedPosition = new Vector2(target.normalizedPosition.x, follower.normalizedPosition.y);
            }
            if (matchVerticalScroll)
            {
                follower.normalizedPosition = new Vector2(follower.normalizedPosition.x, target.normalizedPosition.y);
            }
        }

        /// <summary>
        /// Same test that DoSize uses, without resizing, so the orchestrator can check for pending
        /// work.
        /// </summary>
        public bool ShouldSize()
        {
            var targetSize = target.content.GetSize(CoordinateSystem.Screen);
            return targetSize != lastExpressedSize;
        }

        /// <summary>
        /// Reports pending work only for enabled axes whose positions differ by more than
        /// Mathf.Approximately's tolerance.
        /// </summary>
        public bool ShouldScroll()
        { 
            if (matchHorizontalScroll && !Mathf.Approximately(follower.normalizedPosition.x, target.normalizedPosition.x))
            {
                return true;
            }
            if (matchVerticalScroll && !Mathf.Approximately(follower.normalizedPosition.y, target.normalizedPosition.y))
            {
                return true;
            }
            return false;
        }
    }
}
