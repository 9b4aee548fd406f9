/*
 * Watches one Animation component each frame and tells responder components on the configured
 * GameObjects when playback starts, when it stops, and when a named event string arrives. Awake
 * records the clip names and sorts the responders by interface. Update compares the component's
 * playing flag with the value stored last frame to find each start and stop. lastPlayedClip holds
 * the clip name that every notification passes on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    public class AnimationEventSender : MonoBehaviour
    {
        [SerializeField]
        Animation trackedAnimation;
        [SerializeField]
        GameObject[] eventResponderGameObjects;
        /// <summary>
        /// Clip names in the Animation component's enumeration order; when several clips play at
        /// once, the first playing one in this order is the one reported.
        /// </summary>
        List<string> clipNames = new List<string>();
        List<IAnimationEventResponder_Started> eventResponders_started = new List<IAnimationEventResponder_Started>();
        List<IAnimationEventResponder_Ended> eventResponders_ended = new List<IAnimationEventResponder_Ended>();
        List<IAnimationEventResponder_Event> eventResponders_event = new List<IAnimationEventResponder_Event>();
        /// <summary>
        /// Keeps its value while nothing plays, so an end notification still names the clip that
        /// just stopped.
        /// </summary>
        string lastPlayedClip = "NONE";
        bool isPlaying = false;
        private void Awake()
        {
            // Enumerating an Animation yields its AnimationState entries, one per clip.
            foreach (AnimationState state in trackedAnimation)
            {
                clipNames.Add(state.name);
            }
            foreach(var go in eventResponderGameObjects)
            {
                // A component that implements several responder interfaces is added to each
                // matching list.
                var eventResponders_start = go.GetComponents<IAnimationEventResponder_Started>();
                foreach(var responder in eventResponders_start)
                {
                    eventResponders_started.Add(responder);
                }
                var eventResponders_end = go.GetComponents<IAnimationEventResponder_Ended>();
                foreach(var responder in eventResponders_end)
                {
                    eventResponders_ended.Add(responder);
                }
                var eventResponders_raised = go.GetComponents<IAnimationEventResponder_Event>();
                foreach(var responder in eventResponders_raised)
                {
                    eventResponders_event.Add(responder);
                }
            }
        }
        public void SendAniamationEvent(string animationEvent)
        {
            for(int i = 0; i < eventResponders_event.Count; i++)
            {
                // If no clip is playing at this moment, the clip passed is the one that played
                // last.
                eventResponders_event[i].OnAnimationEvent(trackedAnimation, GetLastPlayedClip(), animationEvent);
            }
        }
        private void Update()
        {
            // A switch to another clip while playback continues only updates lastPlayedClip; no
            // start or end is reported for it.
            if (trackedAnimation.isPlaying && GetPlayingClip() != lastPlayedClip)
            {
                GetLastPlayedClip();
            }
            if (trackedAnimation.isPlaying != isPlaying)
            {
                // isPlaying still holds last frame's value, so true here means playback just
                // stopped; e.g. clip "walk" ends, isPlaying was true, and ended responders receive
                // "walk".
                if (isPlaying)
                {
                    for(int i = 0; i < eventResponders_ended.Count; i++)
                    {
                        eventResponders_ended[i].OnAnimationEnded(trackedAnimation, lastPlayedClip);
                    }
                }
                else
                {
                    GetLastPlayedClip();
                    for(int i = 0; i < eventResponders_started.Count; i++)
                    {
                        eventResponders_started[i].OnAnimationStarted(trackedAnimation, lastPlayedClip);
                    }
                }
                // Stored after notifying, so later frames see no change until playback flips
                // again.
                isPlaying = trackedAnimation.isPlaying;
            }
            
        }
        private string GetLastPlayedClip()
        {
            foreach (var clip in clipNames)
            {
                if (trackedAnimation.IsPlaying(clip))
                {
                    lastPlayedClip = clip;
                    break;
                }
            }
            return lastPlayedClip;
        }
        private string GetPlayingClip()
        {
            foreach (var clip in clipNames)
            {
                if (trackedAnimation.IsPlaying(clip))
                {
                    return clip;
                }
            }
            return "NONE";
        }
    }
}
