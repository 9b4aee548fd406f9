/*
 * Keeps the driver tab's red, yellow and green status badges and its tooltip in line with the
 * hardware state. After registering with EventsManager in Start, it recounts on each controller,
 * effector, motor-sync or audio-on-hardware event. Each recount classifies every serial controller
 * and every hardware effector into a color through the status-to-color helpers. The counts decide
 * which badges and numbers show, ping any color whose total moved since the previous recount, and
 * are written out as a plural-aware tooltip. The three previous-count fields are the only state
 * carried from one recount to the next.
 */
using BotTangoSerial;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class ModeTabDriver : ModeTab, IEventResponder
    {

        /// <summary>
        /// Each color has three parts: a parent that shows or hides the whole badge, the indicator
        /// that is tinted and pinged, and a count label that is shown only when more than one color
        /// is present.
        /// </summary>
        [SerializeField] private GameObject greenStatusIndicatorParent;
        [SerializeField] private StatusIndicator greenStatusIndicator;
        [SerializeField] private TextMeshProUGUI greenCountText;

        [SerializeField] private GameObject yellowStatusIndicatorParent;
        [SerializeField] private StatusIndicator yellowStatusIndicator;
        [SerializeField] private TextMeshProUGUI yellowCountText;
        
        [SerializeField] private GameObject redStatusIndicatorParent;
        [SerializeField] private StatusIndicator redStatusIndicator;
        [SerializeField] private TextMeshProUGUI redCountText;

        /// <summary>
        /// Its descriptionText is overwritten at the end of every recount.
        /// </summary>
        [SerializeField] private TooltipSerializedData tooltipData;
        

        /// <summary>
        /// Totals from the last recount. They start at zero, so the first recount in Start pings
        /// every color that has a non-zero total.
        /// </summary>
        private int previousRedCount;
        private int previousYellowCount;
        private int previousGreenCount;

        private void Start()
        {
            // Registration comes before the first recount so that later events reach HandleEvent;
            // OnDestroy undoes it with the false flag.
            EventsManager.Instance.RegisterResponder(this);

            UpdateIndicators();

            // The tint of each badge is set once here. UpdateIndicators only toggles visibility,
            // sets the count text and pings.
            greenStatusIndicator.UpdateStatus(StatusIndicatiorColor.Green);
            yellowStatusIndicator.UpdateStatus(StatusIndicatiorColor.Yellow);
            redStatusIndicator.UpdateStatus(StatusIndicatiorColor.Red);
        }

        private void OnDestroy()
        {
            // Skips unregistering when no EventsManager instance is left.
            if(EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            // Any event that can change a controller's status, or the set or status of hardware
            // effectors, triggers a full recount; other events are ignored.
            if (baseEvent is UIEvent_ControllerCreated ||
                baseEvent is UIEvent_ControllerDestroyed ||
                baseEvent is UIEvent_ControllerStatusChanged ||
                baseEvent is UIEvent_EffectorLiveChanged ||
                baseEvent is UIEvent_PartCreated ||
                baseEvent is UIEvent_PartsDestroyed ||
                baseEvent is UIEVent_MotorSynchronizationChanged ||
                baseEvent is UIEvent_AudioPlayOnHardwareChanged)
            {
                UpdateIndicators();
            }            
        }

        /// <summary>
        /// Recomputes all counts from scratch instead of adjusting them per event, so the result
        /// depends only on the current controllers and effectors.
        /// </summary>
        private void UpdateIndicators()
        {
            int numControllersOffline = 0;
            int numEffectorsOffline = 0;

            int numControllersYellow = 0;
            int numEffectorsYellow = 0;

            int numControllersGreen = 0;
            int numEffectorsGreen = 0;

            // A controller's status maps to a color through ContollerStatusIndicatorColor;
            // anything that is not Red or Yellow counts as green.
            foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
            {
                StatusIndicatiorColor controllerColor = ContollerStatusIndicatorColor.GetColorForStatus(SerialCommsManager.Instance.controllerMetaData[controller].Status);
                if(controllerColor == StatusIndicatiorColor.Red)
                {
                    numControllersOffline++;
                }
                else if(controllerColor == StatusIndicatiorColor.Yellow)
                {
                    numControllersYellow++;
                }
                else
                {
                    numControllersGreen++;
                }
            }

            // Hardware effectors are the effector parts plus only those audio effectors flagged
            // playOnHardware, so other audio effectors stay out of every count.
            List<IHardwareEffector> effectors = new List<IHardwareEffector>();            
            effectors.AddRange(PartDepot.Instance.GetParts<EffectorPart>());
            foreach (BotAudioEffector audioCell in AudioManager.Instance.GetAllAudioEffectors())
            {
                if (audioCell.playOnHardware)
                {
                    effectors.Add(audioCell);
                }                
            }
            foreach (IHardwareEffector effector in effectors)
            {
                // The same three-way split as controllers: a color other than Red or Yellow counts
                // as green.
                StatusIndicatiorColor effectorColor = EffectorStatusColors.GetColorForStatus(effector.GetEffectorStatus());
                if (effectorColor == StatusIndicatiorColor.Red)
                {
                    numEffectorsOffline++;
                }
                else if (effectorColor == StatusIndicatiorColor.Yellow)
                {
                    numEffectorsYellow++;
                }
                else
                {
                    numEffectorsGreen++;
                }
            }


            // Controllers and effectors merge into one total per color for the badges; the
            // separate counts are kept for the tooltip.
            int totalRed = numControllersOffline + numEffectorsOffline;
            int totalYellow = numControllersYellow + numEffectorsYellow;
            int totalGreen = numControllersGreen + numEffectorsGreen;


            // When exactly one color has anything, only its badge shows and no number is shown.
            // For example, 0 red, 0 yellow and 4 green shows a bare green badge.
            if (totalRed > 0 && totalYellow == 0 && totalGreen == 0)
            {
                redStatusIndicatorParent.SetActive(true);
                greenStatusIndicatorParent.SetActive(false);
                yellowStatusIndicatorParent.SetActive(false);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
            }
            else if (totalYellow > 0 && totalRed == 0 && totalGreen == 0) 
            { 
                redStatusIndicatorParent.SetActive(false);
                greenStatusIndicatorParent.SetActive(false);
                yellowStatusIndicatorParent.SetActive(true);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
            }
            else if (totalGreen > 0 && totalRed == 0 && totalYellow == 0) 
            { 
                redStatusIndicatorParent.SetActive(false);
                greenStatusIndicatorParent.SetActive(true);
                yellowStatusIndicatorParent.SetActive(false);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
            }
            else 
            {
                // Mixed colors, or no items at all, land here. Each color with a non-zero total
                // shows its badge and count: 2 red, 0 yellow and 3 green shows red "2" and green
                // "3" with yellow hidden. With every total zero, all badges are hidden. The label
                // text is set even when the label is hidden.
                redStatusIndicatorParent.SetActive(totalRed > 0);
                redCountText.gameObject.SetActive(totalRed > 0);
                redCountText.text = totalRed.ToString();

                yellowStatusIndicatorParent.SetActive(totalYellow > 0);
                yellowCountText.gameObject.SetActive(totalYellow > 0);
                yellowCountText.text = totalYellow.ToString();

                greenStatusIndicatorParent.SetActive(totalGreen > 0);
                greenCountText.gameObject.SetActive(totalGreen > 0);
                greenCountText.text = totalGreen.ToString();
            }

            // A ping fires on any change in a color's total, up or down, including a drop to zero
            // where that badge was just hidden.
            if (previousRedCount != totalRed)
            {
                redStatusIndicator.ShowPing(StatusIndicatiorColor.Red);
            }

            if (previousYellowCount != totalYellow)
            {
                yellowStatusIndicator.ShowPing(StatusIndicatiorColor.Yellow);
            }

            if (previousGreenCount != totalGreen)
            {
                greenStatusIndicator.ShowPing(StatusIndicatiorColor.Green);
            }

            // Stored after the ping checks so the next recount compares against these totals.
            previousRedCount = totalRed;
            previousYellowCount = totalYellow;
            previousGreenCount = totalGreen;


            // The tooltip lists green lines, then yellow, then red, with controllers before
            // effectors within each. Each line ends in CRLF and adds an "s" when its count is
            // above one; for example, 1 green controller and 3 green effectors give "1 Live
            // Driver." and "3 Live Effectors." on two lines.
            string stringBuilder = string.Empty;

            if (numControllersGreen > 0)
            {
                stringBuilder += numControllersGreen.ToString() + " Live Driver";
                if(numControllersGreen > 1)
                {
                    stringBuilder += "s";
                }
                stringBuilder += ".\r\n";
            }
            if (numEffectorsGreen > 0)
            {
                stringBuilder += numEffectorsGreen.ToString() + " Live Effector";
                if (numEffectorsGreen > 1)
                {
                    stringBuilder += "s";
                }
                stringBuilder += ".\r\n";
            }
            if (numControllersYellow > 0)
            {
                stringBuilder += numControllersYellow.ToString() + " Unable to Connect Driver";
                if (numControllersYellow > 1)
                {
                    stringBuilder += "s";
                }
                stringBuilder += ".\r\n";
            }
            if (numEffectorsYellow > 0)
            {
                stringBuilder += numEffectorsYellow.ToString() + " Not Snychronized Motor";
                if (numEffectorsYellow > 1)
                {
                    stringBuilder += "s";
                }
                stringBuilder += ".\r\n";
            }
            if (numControllersOffline > 0)
            {
                stringBuilder += numControllersOffline.ToString() + " Missing Driver";
                if (numControllersOffline > 1)
                {
                    stringBuilder += "s";
                }
                stringBuilder += ".\r\n";
            }

            if (numEffectorsOffline > 0)
            {
                stringBuilder += numEffectorsOffline.ToString() + " Not Live Effector";
                if (numEffectorsOffline > 1)
                {
                    stringBuilder += "s";
                }
                stringBuilder += ".\r\n";
            }
            // With no controllers and no effectors, the tooltip becomes an empty string.
            tooltipData.descriptionText = stringBuilder;
        }
    }
}
