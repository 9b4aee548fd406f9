/*
 * Lets the user resolve a home conflict on the single selected articulation joint by recalculating
 * either its minimum or its maximum offset. Configure runs Draw, which checks the selection and
 * fills the dropdown with the strategies that pass ResolutionStrategyIsValid. It also records
 * those strategies in validResolutions in the same order, so dropdown indices map back to strategy
 * types. UpdateValues and Apply each build a HomeResolutionResult from the joint's motor link and
 * the selected strategy. UpdateValues only previews the result in the text fields, while Apply
 * writes the chosen offset and registers an undo command. Cancel and Apply both close the modal by
 * sending HideMotorConflictResolutionModal.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class JointHomeMismatchModal : BaseMenu
    {
        /// <summary>
        /// Text colour for a value that the selected strategy recalculates; maintainedColor is used
        /// for every value the strategy keeps.
        /// </summary>
        [SerializeField]
        private Color changedColor = Color.black;
        [SerializeField]
        private Color maintainedColor = Color.black;

        [SerializeField]
        private TextMeshProUGUI minJointOffset;
        [SerializeField]
        private TextMeshProUGUI minMotorSignal;
        [SerializeField]
        private TextMeshProUGUI maxJointOffset;
        [SerializeField]
        private TextMeshProUGUI maxMotorSignal;
        [SerializeField]
        private TextMeshProUGUI homeTitle;
        [SerializeField]
        private TextMeshProUGUI homeMotorSignal;
        [SerializeField]
        private TMP_Dropdown strategyDropdown;

        private ArticulationJoint joint;
        /// <summary>
        /// Strategies offered in the dropdown, kept in the same order as its options so that a
        /// dropdown index converts back to a ResolutionType.
        /// </summary>
        private List<ResolutionType> validResolutions = new List<ResolutionType>();

        private ResolutionType selectedResolutionType;

        public override void Configure()
        {
            base.Configure();

            Draw();
        }

        
        /// <summary>
        /// Acts only when the single selected item is an ArticulationJoint whose motor link reports
        /// a home conflict; otherwise it logs an error and leaves joint unset.
        /// </summary>
        private void Draw()
        {
            ISelectable selectable = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();

            if (selectable != null && selectable is ArticulationJoint
                && (selectable as ArticulationJoint).motorLink != null
                && (selectable as ArticulationJoint).motorLink.HasHomeConflict())
            {
                joint = selectable as ArticulationJoint;

                List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

                // Each joint strategy is listed only if ResolutionStrategyIsValid accepts it,
                // which excludes strategies whose signal span is zero and would give a zero
                // divisor in HomeResolutionResult.
                if (ResolutionStrategyIsValid(ResolutionType.ChangeJointMin))
                {
                    options.Add(new TMP_Dropdown.OptionData("Change Joint Offset at Minimum <sprite name=\"knob\"> <b><u>0.0</U>:"));
                    validResolutions.Add(ResolutionType.ChangeJointMin);
                }
                if (ResolutionStrategyIsValid(ResolutionType.ChangeJointMax))
                { 
                    options.Add(new TMP_Dropdown.OptionData("Change Joint Offset at Maximum <sprite name=\"knob\"> <b><u>1.0</U>:"));
                    validResolutions.Add(ResolutionType.ChangeJointMax);
                }
              
                strategyDropdown.ClearOptions();
                strategyDropdown.options = options;
                // Setting index 0 without notify keeps the dropdown's change callback from firing,
                // so the matching type and preview are set directly below instead.
                strategyDropdown.SetValueWithoutNotify(0);

                selectedResolutionType = validResolutions[0];
                UpdateValues();

                return;
            }

            Debug.LogError("Home Mismatch modal shown when joint not selected");
        }

        private void UpdateValues()
        {
            // The result is rebuilt from the motor link on every call; nothing is cached between
            // strategy changes.
            HomeResolutionResult result = new HomeResolutionResult(joint.motorLink, selectedResolutionType);

            minJointOffset.text = result.jointOffsetMin.ToString("f2");
            maxJointOffset.text = result.jointOffsetMax.ToString("f2");
            minMotorSignal.text = result.motorSignalMin.ToString();
            maxMotorSignal.text = result.motorSignalMax.ToString();
            homeMotorSignal.text = result.motorSignalHome.ToString();
            homeTitle.text = "New Home <sprite name=\"knob\" color=#CFCFCF> <b><u>" + result.usedHomeMovement.ToString("F2") + "</U>:";

            // Only the field that the selected strategy rewrites gets changedColor, and every
            // other field gets maintainedColor.
            minJointOffset.color = selectedResolutionType == ResolutionType.ChangeJointMin ? changedColor : maintainedColor;
            maxJointOffset.color = selectedResolutionType == ResolutionType.ChangeJointMax ? changedColor : maintainedColor;
            minMotorSignal.color = selectedResolutionType == ResolutionType.ChangeMotorMin ? changedColor : maintainedColor;
            maxMotorSignal.color = selectedResolutionType == ResolutionType.ChangeMotorMax ? changedColor : maintainedColor;
            homeMotorSignal.color = selectedResolutionType == ResolutionType.ChangeMotorHome ? changedColor : maintainedColor;

        }
        /// <summary>
        /// ChangeJointMin needs the max signal to differ from home, and ChangeJointMax needs the
        /// min signal to differ from home, because HomeResolutionResult divides by those spans.
        /// Every other type is reported valid.
        /// </summary>
        private bool ResolutionStrategyIsValid(ResolutionType resolutionType)
        {
            switch (resolutionType)
            {
                case ResolutionType.ChangeJointMin:
                    return Mathf.Abs(joint.motorLink.motor.GetMaxSignal() - joint.motorLink.motor.GetHomeSignal()) > 0;
                case ResolutionType.ChangeJointMax:
                    return Mathf.Abs(joint.motorLink.motor.GetMinSignal() - joint.motorLink.motor.GetHomeSignal()) > 0;
                default:
                    return true;

            }
        }
        /// <summary>
        /// value is a dropdown index, resolved through validResolutions.
        /// </summary>
        public void SetStrategy(int value)
        {
            selectedResolutionType = validResolutions[value];
            UpdateValues();
        }
        public void Cancel()
        {
            EventsManager.Instance.SendEvent(new HideMotorConflictResolutionModal());
        }

        /// <summary>
        /// The old offset is captured in the command before ModifyOffset runs, and newValue is read
        /// back from the joint afterwards, so undo holds the before and after values the joint
        /// actually stores. Any type other than ChangeJointMin is applied to the maximum offset.
        /// </summary>
        public void Apply()
        {
            HomeResolutionResult result = new HomeResolutionResult(joint.motorLink, selectedResolutionType);
            bool changeMin = selectedResolutionType == ResolutionType.ChangeJointMin;
            ArticulationJoint.OffsetType offsetType = changeMin ? ArticulationJoint.OffsetType.Minimum : ArticulationJoint.OffsetType.Maximum;

            JointOffsetChangedCommandState command = new JointOffsetChangedCommandState(joint, changeMin ? joint.offsetMin : joint.offsetMax, offsetType);
            joint.ModifyOffset(changeMin ? result.jointOffsetMin : result.jointOffsetMax, offsetType);
            command.newValue = changeMin ? joint.offsetMin : joint.offsetMax;
            StudioUndo.Instance.RegisterCommandState(command);

            EventsManager.Instance.SendEvent(new HideMotorConflictResolutionModal());
        }

        public enum ResolutionType
        {
            ChangeJointMin,
            ChangeJointMax,
            ChangeMotorHome,
            ChangeMotorMin,
            ChangeMotorMax

        }

        /// <summary>
        /// Computes what a strategy would produce without touching the joint. Only the two joint
        /// strategies fill the fields; for other types every field stays zero.
        /// </summary>
        class HomeResolutionResult
        {
            public float jointOffsetMin;
            public float jointOffsetMax;
            public int motorSignalMin;
            public int motorSignalMax;
            public int motorSignalHome;

            public float usedHomeMovement;


            public HomeResolutionResult(MotorJointLink link, ResolutionType resolutionType)
            {
                if (resolutionType == ResolutionType.ChangeJointMin ||
                    resolutionType == ResolutionType.ChangeJointMax)
                {
                    // Example: min 1000, max 2000 and home 1250 give full 1000, used 750 and
                    // unused 250, so usedJointRange is 0.75, unusedJointRange is 0.25 and
                    // usedHomeMovement is 0.25.
                    int fullSignalRange = Mathf.Abs(link.motor.GetMaxSignal() - link.motor.GetMinSignal());
                    int usedSignalRange = Mathf.Abs(link.motor.GetMaxSignal() - link.motor.GetHomeSignal());  
                    int unusedSignalRange = Mathf.Abs(link.motor.GetHomeSignal() - link.motor.GetMinSignal());

                    float usedJointRange = (float)usedSignalRange / (float)fullSignalRange;
                    float unusedJointRange = (float)unusedSignalRange / (float)fullSignalRange;

                    motorSignalMin = link.motor.GetMinSignal();
                    motorSignalMax = link.motor.GetMaxSignal();

                    motorSignalHome = link.motor.GetHomeSignal();
                    usedHomeMovement = Mathf.InverseLerp(link.motor.GetMinSignal(), link.motor.GetMaxSignal(), link.motor.GetHomeSignal());

                    // ChangeJointMin keeps offsetMax and picks offsetMin so that offset 0 falls at
                    // the home fraction. With offsetMax 30 and the numbers above, 30 / 0.75 gives
                    // a span of 40, and 40 × 0.25 gives 10, which is negated to -10; then -10 +
                    // 0.25 × 40 = 0.
                    if (resolutionType == ResolutionType.ChangeJointMin)
                    {
                        float usedOffset = Mathf.Abs(link.articulationJoint.offsetMax) / usedJointRange;
                        float unusedOffset = 1 - usedJointRange;

                        jointOffsetMax = link.articulationJoint.offsetMax;
                        jointOffsetMin = usedOffset * unusedOffset;

                        // A non-negative maximum puts the new minimum on the opposite side of
                        // zero; with a negative maximum the minimum stays positive.
                        if (jointOffsetMax >= 0)
                        {
                            jointOffsetMin *= -1;
                        }
                    }
                    else // ChangeJointMax
                    {
                        // ChangeJointMax mirrors the minimum case. With offsetMin -20 and home
                        // fraction 0.25, 20 / 0.25 gives a span of 80, and 80 × 0.75 gives 60,
                        // which stays positive because the minimum is negative.
                        float usedOffset = Mathf.Abs(link.articulationJoint.offsetMin) / unusedJointRange;
                        float unusedOffset = 1 - unusedJointRange;

                        jointOffsetMin = link.articulationJoint.offsetMin;
                        jointOffsetMax = usedOffset * unusedOffset;

                        if (jointOffsetMin >= 0)
                        {
                            jointOffsetMax *= -1;
                        }
                    }
                }

            }
        }
    }

}
