/*
 * Plays one MovementSequence at a time. Move stops hardware movement, then either folds the
 * unfinished part of the running sequence into the new one or completes the old one, and then
 * starts the new one. Update advances the sequence each frame by the time elapsed on the serial
 * clock. A sequence groups its curves per driver in start-time order and evaluates the
 * latest-started curve of each driver for the view. When its time reaches its duration, it stops
 * and clears inProgressSequence. Events block Move while a file is being opened and unblock it
 * once a project or file has loaded.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.Events;

public class MovementManager : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// While true, Move ignores all requests. HandleEvent sets and clears it.
    /// </summary>
    private bool block = false;

    private static MovementManager _instance;
    public static MovementManager Instance
    {
        get
        {
            // Found lazily in the scene; it stays null if no MovementManager exists.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MovementManager>();
            }

            return _instance;
        }
    }

    
    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    void OnDestroy()
    {
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public class MovementSequence
    {
        public List<IMovementCurve> curvesToPlay;
        /// <summary>
        /// Each driver's curves, sorted by start time so that GetCurvesForTimeInMs can stop at the
        /// first curve that starts later.
        /// </summary>
        Dictionary<IAnimatableDriver, List<IMovementCurve>> driversToCurvesInOrder;
        
        public Action<bool> onComplete;
        public Action<float> onUpdate;

        /// <summary>
        /// The latest end time of any curve, raised to the requested minimum when shorter.
        /// </summary>
        long durationInMS = 0;
        long currentTimeInMS = 0;
        MovementManager movementManager;

        public MovementSequence(List<IMovementCurve> curvesToPlay, Action<bool> onComplete, Action<float> onUpdate, long minimumDurationInMS)
        {
            this.curvesToPlay = curvesToPlay;
            this.onComplete = onComplete;
            this.onUpdate = onUpdate;

            driversToCurvesInOrder = new Dictionary<IAnimatableDriver, List<IMovementCurve>>();
            foreach(IMovementCurve movementCurve in curvesToPlay)
            {
                // For example, a curve starting at 500 ms that lasts 1200 ms pushes the duration
                // to 1700 ms.
                if(durationInMS < movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS())
                {
                    durationInMS = movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS();
                }

                if (!driversToCurvesInOrder.ContainsKey(movementCurve.GetAnimatableDriver()))
                {
                    driversToCurvesInOrder.Add(movementCurve.GetAnimatableDriver(), new List<IMovementCurve>());
                }

                driversToCurvesInOrder[movementCurve.GetAnimatableDriver()].Add(movementCurve);
            }

            foreach(IAnimatableDriver driver in driversToCurvesInOrder.Keys.ToList())
            {
                driversToCurvesInOrder[driver] = driversToCurvesInOrder[driver].OrderBy(o => o.GetStartTimeInMS()).ToList();
            }

            if(durationInMS < minimumDurationInMS)
            {
                durationInMS = minimumDurationInMS;
            }
        }

        public void Start(MovementManager movementManager)
        {
            this.movementManager = movementManager;

            foreach (IMovementCurve movementCurve in curvesToPlay)
            {
                // The duration is recomputed here because MergeWithDanglingCurves adds curves
                // after the constructor has run. It can only grow, so the minimum still holds.
                movementCurve.TryEnqueueHardwareRequests();

                if (durationInMS < movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS())
                {
                    durationInMS = movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS();
                }
            }

            // Evaluates time zero at once. A zero-duration sequence completes and stops inside
            // this call.
            Update(0);
        }

        public void Stop()
        {
            // The view is snapped to the last curve of each driver only when the sequence reached
            // its end. A sequence stopped early leaves the view where evaluation left it.
            if(IsComplete())
            {
                foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys)
                {
                    if (driversToCurvesInOrder[driver].Count > 0)
                    {
                        driversToCurvesInOrder[driver][driversToCurvesInOrder[driver].Count - 1].FinishForView();
                    }
                }
            }

            // Stop relies on Start having stored the manager.
            movementManager.inProgressSequence = null;
            if(onComplete != null)
            {
                // Reports true only when playback reached the full duration.
                onComplete(currentTimeInMS >= durationInMS);      
            }
        }

        public void Update(float deltaTime)
        {
            // The delta is added in whole milliseconds and clamped so that time never passes the
            // duration.
            currentTimeInMS += Convert.ToInt64(deltaTime * 1000);

            if(currentTimeInMS >= durationInMS)
            {
                currentTimeInMS = durationInMS;
            }

            List<IMovementCurve> bestCurvesForCurrentTime = GetCurvesForTimeInMs(currentTimeInMS);
            
            foreach(IMovementCurve movementCurve in bestCurvesForCurrentTime)
            {
                movementCurve.EvaluateForView(currentTimeInMS);
            }

            if(onUpdate != null)
            {
                onUpdate(currentTimeInMS / 1000.0f);
            }

            if(IsComplete())
            {
                Stop();
            }
        }

        /// <summary>
        /// For each driver, picks the last curve whose start is at or before the given time. The
        /// first curve is always a candidate, so every driver with curves is evaluated even before
        /// its first curve begins. For example, curves starting at 0, 1000 and 2000 ms give the
        /// 1000 ms curve at 1500 ms.
        /// </summary>
        List<IMovementCurve> GetCurvesForTimeInMs(float timeInMs)
        {
            List<IMovementCurve> results = new List<IMovementCurve>();

            foreach(IAnimatableDriver driver in driversToCurvesInOrder.Keys)
            {
                if (driversToCurvesInOrder[driver].Count > 0)
                {
                    IMovementCurve bestCurve = null;

                    foreach (IMovementCurve movementCurve in driversToCurvesInOrder[driver])
                    {
                        if (bestCurve == null)
                        {
                            bestCurve = movementCurve;
                        }
                        else
                        {
                            if (movementCurve.GetStartTimeInMS() > timeInMs)
                            {
                                break;
                            }
                            else
                            {
                                bestCurve = movementCurve;
                            }
                        }
                    }

                    results.Add(bestCurve);
                }
            }

            return results;
        }

        public bool IsComplete()
        {
            return currentTimeInMS >= durationInMS;
        }

        public float GetDurration()
        {
            return durationInMS / 1000.0f;
        }

        /// <summary>
        /// Keeps only curves that have not ended by the current time. Each one is trimmed using the
        /// current time and the duration in seconds, so it can continue inside a new sequence.
        /// </summary>
        public List<IMovementCurve> TrimForMerge()
        {
            List<IMovementCurve> thisDanglingCurves = new List<IMovementCurve>();

            foreach (IMovementCurve movementCurve in curvesToPlay)
            {
                if(currentTimeInMS < movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS())
                {
                    movementCurve.Trim(currentTimeInMS / 1000.0f, durationInMS / 1000.0f);
                    thisDanglingCurves.Add(movementCurve);
                }
            }

            return thisDanglingCurves;
        }

        /// <summary>
        /// A dangling curve is kept only for a driver the new sequence has no curve for; otherwise
        /// the new sequence's curves win.
        /// </summary>
        public void MergeWithDanglingCurves(List<IMovementCurve> danglingCurves)
        {
            foreach(IMovementCurve danglingCurve in danglingCurves)
            {
                bool hasOverlap = false;
                foreach(IMovementCurve thisCurve in curvesToPlay)
                {
                    if(thisCurve.GetAnimatableDriver() == danglingCurve.GetAnimatableDriver())
                    {
                        hasOverlap = true;
                        break;
                    } 
                }

                if(!hasOverlap)
                {
                    curvesToPlay.Add(danglingCurve);

                    if (!driversToCurvesInOrder.ContainsKey(danglingCurve.GetAnimatableDriver()))
                    {
                        driversToCurvesInOrder.Add(danglingCurve.GetAnimatableDriver(), new List<IMovementCurve>());
                    }

                    driversToCurvesInOrder[danglingCurve.GetAnimatableDriver()].Add(danglingCurve);
                }
            }
        }
    }

    public MovementSequence inProgressSequence { get; private set; }

    public void Move(MovementSequence movementSequence, bool mergeWithCurrentIfNotComplete)
    {
        if (block)
        {
            return;
        }

        // Resets the clock so the first Update measures elapsed time from this call, not from the
        // previous sequence.
        lastSerialTime = SerialTime.Now;

        List<IMovementCurve> danglingCurves = new List<IMovementCurve>();

        if (inProgressSequence != null)
        {
            SerialCommsManager.Instance.StopAllMovement();

            if (mergeWithCurrentIfNotComplete)
            {
                if (!inProgressSequence.IsComplete())
                {
                    danglingCurves = inProgressSequence.TrimForMerge();
                }

                // The old sequence is not stopped, so its callback runs only when the new sequence
                // finishes.
                movementSequence.onComplete += inProgressSequence.onComplete;
            }
            else
            {
                if(inProgressSequence.onComplete != null)
                {
                    // Without merging, the old callback fires now, with false unless the old
                    // sequence had already finished.
                    inProgressSequence.onComplete(inProgressSequence.IsComplete());
                }
            }
            
        }

        inProgressSequence = movementSequence;
        inProgressSequence.MergeWithDanglingCurves(danglingCurves);
        inProgressSequence.Start(this);        
    }

    long lastSerialTime;
    public void Update()
    {
        if (inProgressSequence != null)
        {
            // Serial time is in milliseconds and is converted to seconds for the sequence.
            float deltaTime = (SerialTime.Now - lastSerialTime) / 1000.0f;
            lastSerialTime = SerialTime.Now;

            inProgressSequence.Update(deltaTime);
        }
    }

    public void Stop()
    {
        if (inProgressSequence != null)
        {
            SerialCommsManager.Instance.StopAllMovement();

            inProgressSequence.Stop();
            if(inProgressSequence != null)
            {
                inProgressSequence = null;
            }
        }
    }


    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ClearForFileOpening)
        {
            //clear everything!
            Stop();
            // Stops playback first, then blocks new moves until a project or file has loaded.
            block = true;
        }
        else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            block = false;
        }
    }
}
