/*
 * Tests the motor, stepper, joint-axis and event configuration UI against live parts in a
 * TestScene. Each test checks that edits change the part and are reversed newest first by undo and
 * replayed by redo. UI components are built through PartsKit.Ui from alternating field names and
 * values. The local IntField and FloatField helpers give a field a TMP_InputField and a text
 * component, so scene.Type can enter text, and motion is read back with TestScene.Movement after
 * waiting frames.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// A bare int field with its own TMP input and text component, so the test can type into
        /// it.
        /// </summary>
        static StudioIntInputField IntField()
        {
            StudioIntInputField field = new GameObject("Field").AddComponent<StudioIntInputField>();
            field.inputField = field.gameObject.AddComponent<TMP_InputField>();
            field.inputField.textComponent = field.gameObject.AddComponent<TextMeshProUGUI>();
            return field;
        }

        static MotorConfigurationGizmo Gizmo(MotorConfigurationPanel.GizmoState state)
        {
            // Each gizmo gets its state plus a selection transition, a test button and a signal
            // field.
            return PartsKit.Ui<MotorConfigurationGizmo>("gizmoState", state, "selectionTransition", PartsKit.Transition(),
                "testButton", PartsKit.Button(), "signalInput", IntField());
        }

        [Fact]
        public void ServoSignalRangeHomeAndTest()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Servo servo = scene.Spawn(new Servo());
            List<object> fields = new List<object> { "titleText", new GameObject().AddComponent<TextMeshProUGUI>(), "motorParent", new GameObject(), "stepperParent", new GameObject() };
            // The panel needs min, max and home gizmos for both the motor and stepper groups, six
            // in all, named by prefix.
            foreach (string prefix in new[] { "motor", "stepper" })
            {
                fields.AddRange(new object[] { prefix + "MinGizmo", Gizmo(MotorConfigurationPanel.GizmoState.Min), prefix + "MaxGizmo", Gizmo(MotorConfigurationPanel.GizmoState.Max), prefix + "HomeGizmo", Gizmo(MotorConfigurationPanel.GizmoState.Home) });
            }
            MotorConfigurationPanel panel = PartsKit.Ui<MotorConfigurationPanel>(fields.ToArray());
            panel.Configure();
            MotorConfigurationGizmo home = Fields.Get<MotorConfigurationGizmo>(panel, "motorHomeGizmo");
            MotorConfigurationGizmo max = Fields.Get<MotorConfigurationGizmo>(panel, "motorMaxGizmo");
            scene.Frames(1);
            // After Configure and one frame, the home field shows the new servo's starting home
            // signal of 1500.
            Assert.Equal("1500", Fields.Get<StudioIntInputField>(home, "signalInput").inputField.text);

            // Max is typed before home, and both values are expected on the servo with the home
            // test button enabled.
            scene.Type(Fields.Get<StudioIntInputField>(max, "signalInput").inputField, "2400");
            scene.Type(Fields.Get<StudioIntInputField>(home, "signalInput").inputField, "2100");
            Assert.Equal(2400, servo.MaximumPWM);
            Assert.Equal(2100, servo.HomePWM);
            Assert.True(Fields.Get<JalveVio.Core.UI.JalveVioButton>(home, "testButton").desiredInteractableState);

            // Testing the max gizmo records 2400 as the last tested signal and moves the servo to
            // movement 1 within five frames. It also leaves that gizmo's test button disabled.
            max.HandleTest();
            Assert.Equal(2400, panel.lastTestedSignal);
            Assert.True(scene.FramesUntil(() => TestScene.Movement(servo) == 1f, 5));
            Assert.False(Fields.Get<JalveVio.Core.UI.JalveVioButton>(max, "testButton").desiredInteractableState);

            // Undo reverses the newest edit first: home returns to 1500 while max stays at 2400,
            // then max returns to its starting 2000. Two redos replay both.
            PartsKit.Undo(scene);
            Assert.Equal(1500, servo.HomePWM);
            Assert.Equal(2400, servo.MaximumPWM);
            PartsKit.Undo(scene);
            Assert.Equal(2000, servo.MaximumPWM);
            PartsKit.Redo(scene);
            PartsKit.Redo(scene);
            Assert.Equal(2400, servo.MaximumPWM);
            Assert.Equal(2100, servo.HomePWM);

            // A jog of another motor merged into a running jog still brings the first to its end.
            Servo other = scene.Spawn(new Servo());
            // The first jog sends the servo toward 0 and runs two frames before the other servo's
            // jog arrives.
            Jogger.SendJog(new List<IAnimatableDriverTarget> { new MovementDriverTarget(servo.GetAnimatableDriver(), 0f) });
            scene.Frames(2);
            Jogger.SendJog(new List<IAnimatableDriverTarget> { new MovementDriverTarget(other.GetAnimatableDriver(), 1f) });
            Assert.True(scene.FramesUntil(() => MovementManager.Instance.inProgressSequence == null, 5));
            Assert.Equal(0f, TestScene.Movement(servo), 3);
        }
    
        [Fact]
        public void StepperConnectionPinsAndTypeUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            Stepper stepper = scene.Spawn(new Stepper());
            // The I2C address is a string field, so it is built here rather than through IntField.
            StudioStringInputField address = new GameObject("Address").AddComponent<StudioStringInputField>();
            address.inputField = address.gameObject.AddComponent<TMP_InputField>();
            StepperConnectionCell cell = PartsKit.Ui<StepperConnectionCell>("connectionTypeDropdown", new GameObject().AddComponent<TMP_Dropdown>(),
                "pinParent", new GameObject(), "stepDirParent", new GameObject(), "i2cParent", new GameObject(),
                "pinAPos", IntField(), "pinANeg", IntField(), "pinBPos", IntField(), "pinBNeg", IntField(), "pinStep", IntField(), "pinDir", IntField(),
                "clockwiseIsLow", new GameObject().AddComponent<TMP_Dropdown>(), "addressI2C", address, "pinI2C", IntField());
            // A new stepper starts in step/dir mode, whose group Configure makes active.
            cell.Configure(stepper);
            Assert.True(cell.stepDirParent.activeSelf);

            // In step/dir mode the serial identifier follows the step pin, so typing 7 makes it
            // "7".
            scene.Type(cell.pinStep.inputField, "7");
            Assert.Equal("7", stepper.GetSerialIdentifier());
            // Option 0 of the clockwise dropdown sets ClockwiseIsLow to true.
            cell.ChangeClockwiseSignalOnStepDir(0);
            SerializedStepDirStepperHardwareConfiguration stepDir = (SerializedStepDirStepperHardwareConfiguration)stepper.serializedMotorHardwareConfiguration;
            Assert.True(stepDir.ClockwiseIsLow);
            // Option 1 replaces the configuration with a pin-based one that has 100 max clock
            // steps. It also swaps the visible group, and the identifier then follows pin A+.
            cell.ChangeConnectionType(1);
            SerializedPinStepperHardwareConfiguration pins = Assert.IsType<SerializedPinStepperHardwareConfiguration>(stepper.serializedMotorHardwareConfiguration);
            Assert.Equal(100, pins.MaxClockSteps);
            Assert.True(cell.pinParent.activeSelf && !cell.stepDirParent.activeSelf);
            scene.Type(cell.pinAPos.inputField, "9");
            Assert.Equal("9", stepper.GetSerialIdentifier());

            // Four undos step back through pin A, connection type, clockwise and step pin, ending
            // at identifier "0". Four redos bring pin A back to 9.
            PartsKit.Undo(scene);
            PartsKit.Undo(scene);
            Assert.IsType<SerializedStepDirStepperHardwareConfiguration>(stepper.serializedMotorHardwareConfiguration);
            Assert.Equal("7", stepper.GetSerialIdentifier());
            PartsKit.Undo(scene);
            Assert.False(((SerializedStepDirStepperHardwareConfiguration)stepper.serializedMotorHardwareConfiguration).ClockwiseIsLow);
            PartsKit.Undo(scene);
            Assert.Equal("0", stepper.GetSerialIdentifier());
            for (int i = 0; i < 4; i++)
            {
                PartsKit.Redo(scene);
            }
            Assert.Equal("9", stepper.GetSerialIdentifier());

            // Going straight from the I2C pin field to the address field keeps each value apart.
            cell.ChangeConnectionType(2);
            SerializedI2CStepperHardwareConfiguration i2c = (SerializedI2CStepperHardwareConfiguration)stepper.serializedMotorHardwareConfiguration;
            // Text goes into the pin field over frames, and focus then moves straight to the
            // address field. The pin must read 5 and the address must still read 0x60, not the
            // pin's value.
            cell.pinI2C.inputField.ActivateInputField();
            scene.Frames(1);
            cell.pinI2C.inputField.text = "5";
            scene.Frames(2);
            cell.pinI2C.inputField.DeactivateInputField();
            cell.addressI2C.inputField.ActivateInputField();
            scene.Frames(2);
            Assert.Equal(5, i2c.Pin);
            Assert.Equal(0x60, i2c.I2CAddress);
        }
    
        [Fact]
        public void JointAxisAndMotorLinkReballanceUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            ArticulationJoint joint = scene.Spawn(new ArticulationJoint());
            // The servo is spawned as a child of the joint.
            Servo servo = scene.Spawn(new Servo(), joint);
            TMP_Dropdown dropdown = new GameObject().AddComponent<TMP_Dropdown>();
            ArticulationJointAxisCell cell = PartsKit.Ui<ArticulationJointAxisCell>("axisDropdown", dropdown);
            cell.Configure(joint);
            // A new joint starts on axis RotY, and the dropdown shows it by the enum's integer
            // value.
            Assert.Equal((int)ArticulationJoint.AxisType.RotY, dropdown.value);

            cell.SetAxis((int)ArticulationJoint.AxisType.PosX);
            Assert.Equal(ArticulationJoint.AxisType.PosX, joint.axis);
            // Linking registers the servo with the joint. Raising the maximum offset to 120 then
            // gives a home conflict.
            MotorJointLink link = new MotorJointLink(joint, servo);
            link.RegisterWithJointAndMotor();
            joint.ModifyOffset(120, ArticulationJoint.OffsetType.Maximum);
            Assert.True(link.HasHomeConflict());
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(joint);
            // The prefab and spawner let the event show the modal, and GetClone returns the
            // instance that is shown. After Cancel and a frame, the spawner is no longer shown.
            JointHomeMismatchModal prefab = Ui.Make<JointHomeMismatchModal>(Layouts.Prefab(scene.root, "Home Mismatch").transform);
            MenuSpawner_JointHomeMismatchModal modal = Layouts.Spawner<MenuSpawner_JointHomeMismatchModal>(scene.root, prefab);
            EventsManager.Instance.SendEvent(new ShowMotorConflictResolutionModal());
            ((JointHomeMismatchModal)modal.GetClone()).Cancel();
            scene.Frames(1);
            Assert.False(modal.IsShown);
            EventsManager.Instance.SendEvent(new ShowMotorConflictResolutionModal());
            ((JointHomeMismatchModal)modal.GetClone()).Apply();
            scene.Frames(1);
            Assert.Equal((-120f, 120f, false, false), (joint.offsetMin, joint.offsetMax, link.HasHomeConflict(), modal.IsShown));
            PartsKit.Undo(scene);
            Assert.Equal((-45f, 120f), (joint.offsetMin, joint.offsetMax));
            EventsManager.Instance.SendEvent(new ShowMotorConflictResolutionModal());
            JointHomeMismatchModal secondModal = (JointHomeMismatchModal)modal.GetClone();
            // Strategy 1 instead brings the maximum down to 45, matching the -45 minimum.
            secondModal.SetStrategy(1);
            secondModal.Apply();
            Assert.Equal((-45f, 45f), (joint.offsetMin, joint.offsetMax));
            PartsKit.Undo(scene);
            // After that edit is undone, Reballance clears the conflict by moving the servo home
            // signal from 1500 to 1273.
            link.Reballance();
            Assert.Equal(1273, servo.HomePWM);
            Assert.False(link.HasHomeConflict());

            // Undo reverses the reballance first and then the axis change, which also resets the
            // dropdown. Redo restores the axis first and then the 1273 home.
            PartsKit.Undo(scene);
            Assert.Equal(1500, servo.HomePWM);
            PartsKit.Undo(scene);
            Assert.Equal(ArticulationJoint.AxisType.RotY, joint.axis);
            Assert.Equal((int)ArticulationJoint.AxisType.RotY, dropdown.value);
            PartsKit.Redo(scene);
            Assert.Equal((int)ArticulationJoint.AxisType.PosX, dropdown.value);
            PartsKit.Redo(scene);
            Assert.Equal(1273, servo.HomePWM);
        }
    
        static StudioFloatInputField FloatField()
        {
            StudioFloatInputField field = new GameObject("Field").AddComponent<StudioFloatInputField>();
            field.inputField = field.gameObject.AddComponent<TMP_InputField>();
            field.inputField.textComponent = field.gameObject.AddComponent<TextMeshProUGUI>();
            return field;
        }

        [Fact]
        public void EventHomeAndSpeedUndoRedo()
        {
            using TestScene scene = new TestScene();
            scene.NewProject();
            CurvedEventCaster curved = scene.Spawn(new CurvedEventCaster());
            OnOffEventCaster onOff = scene.Spawn(new OnOffEventCaster());
            // The cell gets a movement group, an on/off group and a float movement field. Typing
            // 0.25 sets HomeMovement, and the caster reaches that movement within five frames.
            EventHomeConfigurationCell curvedCell = PartsKit.Ui<EventHomeConfigurationCell>("homeMovementGroup", new GameObject(), "homeOnOffGroup", new GameObject(), "movementInputField", FloatField());
            curvedCell.Configure(curved);
            float oldHome = curved.HomeMovement;
            scene.Type(curvedCell.movementInputField.inputField, "0.25");
            Assert.Equal(0.25f, curved.HomeMovement);
            Assert.True(scene.FramesUntil(() => TestScene.Movement(curved) == 0.25f, 5));
            // The curved cell is destroyed before a cell of the same type is configured for the
            // on/off caster.
            Object.Destroy(curvedCell.gameObject);
            JalveVio.Core.UI.JalveVioToggle toggle = new GameObject().AddComponent<JalveVio.Core.UI.JalveVioToggle>();
            EventHomeConfigurationCell onOffCell = PartsKit.Ui<EventHomeConfigurationCell>("homeMovementGroup", new GameObject(), "homeOnOffGroup", new GameObject(), "homeOnOffToggle", toggle);
            onOffCell.Configure(onOff);
            CurvedEventSpeedConfigurationSubcell speed = PartsKit.Ui<CurvedEventSpeedConfigurationSubcell>("maxSpeedInput", FloatField(), "jogSpeedInput", IntField());
            speed.Configure(curved);
            float oldSpeed = curved.MaxNormalizedSpeed;
            // Flipping onAtHome retargets the on/off driver to the new state within five frames.
            onOffCell.SetOnAtHome(!onOff.onAtHome);
            bool on = onOff.onAtHome;
            Assert.True(scene.FramesUntil(() => (onOff.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on == on, 5));
            // The entered 4 is expected back as a MaxNormalizedSpeed of 0.25, so the field text
            // and the stored value are on different scales.
            scene.Type(speed.maxSpeedInput.inputField, "4");
            Assert.Equal(0.25f, curved.MaxNormalizedSpeed, 4);

            // Three undos reverse speed, then on/off (the toggle included), then home movement.
            // Three redos restore all three.
            PartsKit.Undo(scene);
            Assert.Equal(oldSpeed, curved.MaxNormalizedSpeed);
            PartsKit.Undo(scene);
            Assert.Equal(!on, onOff.onAtHome);
            Assert.Equal(!on, toggle.isOn);
            PartsKit.Undo(scene);
            Assert.Equal(oldHome, curved.HomeMovement);
            PartsKit.Redo(scene);
            PartsKit.Redo(scene);
            PartsKit.Redo(scene);
            Assert.Equal(0.25f, curved.HomeMovement);
            Assert.Equal(on, toggle.isOn);
            Assert.Equal(0.25f, curved.MaxNormalizedSpeed, 4);
        }
    }
}
