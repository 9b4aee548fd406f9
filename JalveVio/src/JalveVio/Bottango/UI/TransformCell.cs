/*
 * Binds a part's home position, home rotation and size to nine float input fields. Configure hands
 * each field a set of delegates: a getter; a setter that writes the part and, for position and
 * rotation, raises UIEvent_PartHomeLocalTransformChanged with the old value; a factory for a
 * command state; an updater that writes the edited value into that state; and, for position and
 * rotation, a color getter. For articulation joints, the position and rotation fields show the
 * live pose whenever it differs from home and switch to expressedColor. HandleEvent locks the cell
 * during joint panels, indications, offset picking and target-pose setting, and while the part
 * itself is locked.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class TransformCell : BaseMenu
    {
        /// <summary>
        /// Wraps the three position fields; it is hidden for IK chains.
        /// </summary>
        public GameObject posOverallParent;
        public StudioFloatInputField posX;
        public StudioFloatInputField posY;
        public StudioFloatInputField posZ;

        public StudioFloatInputField rotX;
        public StudioFloatInputField rotY;
        public StudioFloatInputField rotZ;

        public StudioFloatInputField sizeX;
        public StudioFloatInputField sizeY;
        public StudioFloatInputField sizeZ;

        public GameObject sizeXParent;
        public GameObject sizeYParent;
        public GameObject sizeZParent;
        
        /// <summary>
        /// Hidden when the part reports no size fields.
        /// </summary>
        public GameObject sizeOverallParent;

        /// <summary>
        /// homeColor marks a field showing the home value; expressedColor marks a joint field
        /// showing a live value that differs from home.
        /// </summary>
        public Color homeColor;
        public Color expressedColor;
        /// <summary>
        /// Faded and made non-interactive by LockInteractivity.
        /// </summary>
        public CanvasGroup lockCanvasGroup;

        private Articulation.Part target;
        /// <summary>
        /// Tracks the applied lock so repeated lock or unlock requests don't restart the fade.
        /// </summary>
        private bool interactivityLocked = false;

        public void Configure(Articulation.Part target)
        {
            // Base menu setup runs first. The delegates below capture the target parameter; the
            // field is kept for HandleEvent and LockInteractivity.
            Configure();
            this.target = target;


            // Hides trailing size fields by count: 2 hides Z, 1 hides Y and Z, and 0 hides the
            // whole size section. Any other count changes nothing, and nothing is re-shown here.
            switch (target.partView.GetNumberOfSizeFields())
            {
                case 2:
                    sizeZParent.SetActive(false);
                    sizeZ.gameObject.SetActive(false);
                    break;
                case 1:
                    sizeZParent.SetActive(false);
                    sizeZ.gameObject.SetActive(false);
                    sizeYParent.SetActive(false);
                    sizeY.gameObject.SetActive(false);
                    break;
                case 0:
                    sizeZParent.SetActive(false);
                    sizeZ.gameObject.SetActive(false);
                    sizeYParent.SetActive(false);
                    sizeY.gameObject.SetActive(false);
                    sizeXParent.SetActive(false);
                    sizeX.gameObject.SetActive(false);
                    sizeOverallParent.SetActive(false);
                    break;
                default:
                    break;
            }

            // IK chains get no position section, and their position fields are not configured.
            if(target is IKChain)
            {
                posOverallParent.SetActive(false);
            }
            else
            {
                // posX: for a joint whose live local x differs from home, the field shows and
                // colors the live x; otherwise it shows the home x. Editing writes the home
                // position in both cases.
                posOverallParent.SetActive(true);

                //home is readonly position in articulation joints, not in configure plate
                posX.Configure(
                    () => target is ArticulationJoint &&
                            !MathfExtensions.Approximately(target.partView.gameObject.transform.localPosition.x,
                                                target.HomeLocalPosition.x) ?
                            target.partView.gameObject.transform.localPosition.x : target.HomeLocalPosition.x,
                    (float f) => {
                        // Keeps the pre-edit home position so the change event carries the old
                        // value along with the unchanged rotation.
                        Vector3 originalVec = target.HomeLocalPosition;
                        Vector3 newVec = originalVec;
                        newVec.x = f;
                        target.SetHomeLocalPosition(newVec);
                        EventsManager.Instance.SendEvent(new Articulation.UIEvent_PartHomeLocalTransformChanged(target, target.HomeLocalRotation, originalVec));
                    },
                    () => { return new PartHomePositionCommandState(target); },
                    (ICommandState command, float f) => {
                        // Only this axis of the command's ending position is replaced, keeping the
                        // other two axes from earlier edits.
                        Vector3 newVec = (command as PartHomePositionCommandState).endingPosition;
                        newVec.x = f;
                        (command as PartHomePositionCommandState).endingPosition = newVec;
                    },
                    () => target is ArticulationJoint &&
                            !MathfExtensions.Approximately(target.partView.gameObject.transform.localPosition.x,
                                            target.HomeLocalPosition.x) ?
                            expressedColor : homeColor
                            );

                // posY and posZ repeat the posX pattern on their own axis.
                posY.Configure(
                    () => target is ArticulationJoint &&
                            !MathfExtensions.Approximately(target.partView.gameObject.transform.localPosition.y,
                                                target.HomeLocalPosition.y) ?
                            target.partView.gameObject.transform.localPosition.y : target.HomeLocalPosition.y,
                    (float f) => {
                        Vector3 originalVec = target.HomeLocalPosition;
                        Vector3 newVec = originalVec;
                        newVec.y = f;
                        target.SetHomeLocalPosition(newVec);
                        EventsManager.Instance.SendEvent(new Articulation.UIEvent_PartHomeLocalTransformChanged(target, target.HomeLocalRotation, originalVec));
                    },
                    () => { return new PartHomePositionCommandState(target); },
                    (ICommandState command, float f) => {
                        Vector3 newVec = (command as PartHomePositionCommandState).endingPosition;
                        newVec.y = f;
                        (command as PartHomePositionCommandState).endingPosition = newVec;
                    },
                    () => target is ArticulationJoint &&
                            !MathfExtensions.Approximately(target.partView.gameObject.transform.localPosition.y,
                                            target.HomeLocalPosition.y) ?
                            expressedColor : homeColor
                            );

                posZ.Configure(
                    () => target is ArticulationJoint &&
                            !MathfExtensions.Approximately(target.partView.gameObject.transform.localPosition.z,
                                                target.HomeLocalPosition.z) ?
                            target.partView.gameObject.transform.localPosition.z : target.HomeLocalPosition.z,
                    (float f) => {
                        Vector3 originalVec = target.HomeLocalPosition;
                        Vector3 newVec = originalVec;
                        newVec.z = f;
                        target.SetHomeLocalPosition(newVec);
                        EventsManager.Instance.SendEvent(new Articulation.UIEvent_PartHomeLocalTransformChanged(target, target.HomeLocalRotation, originalVec));
                    },
                    () => { return new PartHomePositionCommandState(target); },
                    (ICommandState command, float f) => {
                        Vector3 newVec = (command as PartHomePositionCommandState).endingPosition;
                        newVec.z = f;
                        (command as PartHomePositionCommandState).endingPosition = newVec;
                    },
                    () => target is ArticulationJoint &&
                            !MathfExtensions.Approximately(target.partView.gameObject.transform.localPosition.z,
                                            target.HomeLocalPosition.z) ?
                            expressedColor : homeColor
                    );
            }

            //home is readonly rotation in articulation joints, not in configure plate
            rotX.Configure(
                () =>
                {
                    // rotX mirrors posX on Euler x, comparing the transform's current local Euler
                    // x with the home rotation's.
                    if (target is ArticulationJoint)
                    {
                        if (!MathfExtensions.Approximately(target.partView.gameObject.transform.localRotation.eulerAngles.x,
                                        target.HomeLocalRotation.eulerAngles.x))
                        {
                            return target.partView.gameObject.transform.localRotation.eulerAngles.x;
                        }
                    }
                    return target.HomeLocalRotation.eulerAngles.x;
                },
                (float f) => {
                    // The old rotation is captured before the write so the change event can report
                    // it.
                    Quaternion oldQuaternion = target.HomeLocalRotation;
                    // The rotation is rebuilt from this value plus the Y and Z fields' parsed
                    // values, not from the old quaternion's eulerAngles. A rotation has more than
                    // one Euler decomposition, and the angles Unity returns need not match what
                    // the other two fields display.
                    Quaternion newQuaternion = Quaternion.Euler(f, rotY.Parse().parsedVal, rotZ.Parse().parsedVal);
                    target.SetHomeLocalRotation(newQuaternion);
                    EventsManager.Instance.SendEvent(new Articulation.UIEvent_PartHomeLocalTransformChanged(target, oldQuaternion, target.HomeLocalPosition));
                },
                () => { return new PartHomeRotationCommandState(target); },
                (ICommandState command, float f) => {
                    // The command state is edited through Euler angles: read the ending rotation's
                    // angles, replace x, and rebuild the quaternion.
                    Vector3 eulers = (command as PartHomeRotationCommandState).endingRotation.eulerAngles;
                    eulers.x = f;
                    (command as PartHomeRotationCommandState).endingRotation = Quaternion.Euler(eulers);
                },
                () =>
                {
                    if (target is ArticulationJoint)
                    {
                        if (!MathfExtensions.Approximately(target.partView.gameObject.transform.localRotation.eulerAngles.x,
                                        target.HomeLocalRotation.eulerAngles.x))
                        {
                            return expressedColor;
                        }
                    }
                    return homeColor;
                }
                );

            //home is readonly rotation in articulation joints, not in configure plate
            rotY.Configure(
                () => {
                    // rotY and rotZ follow the rotX pattern on their own axis, each rebuilding the
                    // rotation with the other two fields' parsed values.
                    if (target is ArticulationJoint)
                    {
                        if (!MathfExtensions.Approximately(target.partView.gameObject.transform.localRotation.eulerAngles.y,
                                        target.HomeLocalRotation.eulerAngles.y))
                        {
                            return target.partView.gameObject.transform.localRotation.eulerAngles.y;
                        }
                    }
                    return target.HomeLocalRotation.eulerAngles.y;
                },
                (float f) => {
                    Quaternion oldQuaternion = target.HomeLocalRotation;
                    Quaternion newQuaternion = Quaternion.Euler(rotX.Parse().parsedVal, f, rotZ.Parse().parsedVal);
                    target.SetHomeLocalRotation(newQuaternion);
                    EventsManager.Instance.SendEvent(new Articulation.UIEvent_PartHomeLocalTransformChanged(target, oldQuaternion, target.HomeLocalPosition));
                },
                () => { return new PartHomeRotationCommandState(target); },
                (ICommandState command, float f) => {
                    Vector3 eulers = (command as PartHomeRotationCommandState).endingRotation.eulerAngles;
                    eulers.y = f;
                    (command as PartHomeRotationCommandState).endingRotation = Quaternion.Euler(eulers);
                },
                () => {
                    if (target is ArticulationJoint)
                    {
                        if (!MathfExtensions.Approximately(target.partView.gameObject.transform.localRotation.eulerAngles.y,
                                        target.HomeLocalRotation.eulerAngles.y))
                        {
                            return expressedColor;
                        }
                    }
                    return homeColor;
                }
                );

            //home is readonly rotation in articulation joints, not in configure plate
            rotZ.Configure(
                () => {
                    if (target is ArticulationJoint)
                    {
                        if (!MathfExtensions.Approximately(target.partView.gameObject.transform.localRotation.eulerAngles.z,
                                        target.HomeLocalRotation.eulerAngles.z))
                        {
                            return target.partView.gameObject.transform.localRotation.eulerAngles.z;
                        }
                    }
                    return target.HomeLocalRotation.eulerAngles.z;
                },
                (float f) => {
                    Quaternion oldQuaternion = target.HomeLocalRotation;
                    Quaternion newQuaternion = Quaternion.Euler(rotX.Parse().parsedVal, rotY.Parse().parsedVal, f);
                    target.SetHomeLocalRotation(newQuaternion);
                    EventsManager.Instance.SendEvent(new Articulation.UIEvent_PartHomeLocalTransformChanged(target, oldQuaternion, target.HomeLocalPosition));
                },
                () => { return new PartHomeRotationCommandState(target); },
                (ICommandState command, float f) => {
                    Vector3 eulers = (command as PartHomeRotationCommandState).endingRotation.eulerAngles;
                    eulers.z = f;
                    (command as PartHomeRotationCommandState).endingRotation = Quaternion.Euler(eulers);
                },
                () => {
                    if (target is ArticulationJoint)
                    {
                        if (!MathfExtensions.Approximately(target.partView.gameObject.transform.localRotation.eulerAngles.z,
                                        target.HomeLocalRotation.eulerAngles.z))
                        {
                            return expressedColor;
                        }
                    }
                    return homeColor;
                }
                );

            // Focusing one rotation field pauses the other two until its focus ends; their parsed
            // values feed the focused field's setter.
            rotX.OnFocusStart += () => { rotY.paused = true; rotZ.paused = true; };
            rotY.OnFocusStart += () => { rotX.paused = true; rotZ.paused = true; };
            rotZ.OnFocusStart += () => { rotX.paused = true; rotY.paused = true; };

            rotX.OnFocusEnd += () => { rotY.paused = false; rotZ.paused = false; };
            rotY.OnFocusEnd += () => { rotX.paused = false; rotZ.paused = false; };
            rotZ.OnFocusEnd += () => { rotX.paused = false; rotY.paused = false; };

            // Size fields read and write target.Size one component at a time, build a
            // SizeCommandState, and take no color delegate.
            sizeX.Configure(
                () => target.Size.x,
                (float f) => {
                    Vector3 size = target.Size;
                    size.x = f;
                    target.Size = size;
                },
                () => { return new SizeCommandState(target); },
                (ICommandState command, float f) => {
                    Vector3 size = (command as SizeCommandState).endingSize;
                    size.x = f;
                    (command as SizeCommandState).endingSize = size;
                }
                );
            sizeY.Configure(
                () => target.Size.y,
                (float f) => {
                    Vector3 size = target.Size;
                    size.y = f;
                    target.Size = size;
                },
                () => { return new SizeCommandState(target); },
                (ICommandState command, float f) => {
                    Vector3 size = (command as SizeCommandState).endingSize;
                    size.y = f;
                    (command as SizeCommandState).endingSize = size;
                }
                );
            sizeZ.Configure(
                () => target.Size.z,
                (float f) => {
                    Vector3 size = target.Size;
                    size.z = f;
                    target.Size = size;
                },
                () => { return new SizeCommandState(target); },
                (ICommandState command, float f) => {
                    Vector3 size = (command as SizeCommandState).endingSize;                    
                    size.z = f;
                    (command as SizeCommandState).endingSize = size;
                }
                );


            // A part that is already locked starts with the cell locked.
            if (target.Locked)
            {
                LockInteractivity(true);
            }
        }

        /// <summary>
        /// Clears all nine fields, including ones hidden or left unconfigured.
        /// </summary>
        public void Clear()
        {
            posX.Clear();
            posY.Clear();
            posZ.Clear();

            rotX.Clear();
            rotY.Clear();
            rotZ.Clear();

            sizeX.Clear();
            sizeY.Clear();
            sizeZ.Clear();
        }

        /// <summary>
        /// Base handling runs first. Each later check locks or unlocks on its own, so an event that
        /// matches none of them changes nothing.
        /// </summary>
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is Articulation.UIEvent_ShowJointPanel) {
                LockInteractivity(true);
            }
            if (baseEvent is Articulation.UIEvent_HideJointPanel) {
                LockInteractivity(false);
            }
            // An indication locks the cell until the matching end event.
            if (baseEvent is UIEvent_BeginIndication) {
                LockInteractivity(true);
            }
            if (baseEvent is UIEvent_EndIndication) {
                LockInteractivity(false);
            }

            // Picking a joint offset target locks the cell; returning to None unlocks it.
            if(baseEvent is Articulation.UIEvent_JointSelectedOffsetChanged jointIndicationBegan)
            {
                if(jointIndicationBegan.jointOffsetTarget == Articulation.JointOffsetTarget.None)
                {
                    LockInteractivity(false);
                }
                else
                {
                    LockInteractivity(true);
                }
            }

            // Setting a target pose locks the cell until the matching end event.
            if (baseEvent is Articulation.UIEvent_BeginSetTargetPose)
            {
                LockInteractivity(true);
            }
            if (baseEvent is Articulation.UIEvent_EndSetTargetPose)
            {
                LockInteractivity(false);
            }

            // A lock change on this part locks the cell when the part became locked and otherwise
            // tries to unlock it.
            if(baseEvent is Articulation.UIEvent_PartLockChanged partLockChanged)
            {
                if(partLockChanged.part == target)
                {
                    LockInteractivity(target.Locked);
                }
            }
        }

        /// <summary>
        /// Unlock requests are refused while the part is locked, so the end of a panel, indication
        /// or pose edit cannot reopen a locked part. Lock requests apply whatever the part's state.
        /// </summary>
        private void LockInteractivity(bool locked)
        {
            if (locked && !interactivityLocked)
            {
                // Fades to 40% opacity over 0.25 seconds and stops raycasts and interaction so the
                // fields can't be edited.
                lockCanvasGroup.DOFade(0.4f, 0.25f);
                lockCanvasGroup.blocksRaycasts = false;
                lockCanvasGroup.interactable = false;
                interactivityLocked = true;
            }
            else if (!locked && interactivityLocked)
            {
                // Returns without clearing interactivityLocked, so the cell stays locked until a
                // later unlock request finds the part unlocked.
                if (target.Locked)
                {
                    return;
                }
                lockCanvasGroup.DOFade(1.0f, 0.25f);
                lockCanvasGroup.blocksRaycasts = true;
                lockCanvasGroup.interactable = true;
                interactivityLocked = false;
            }
        }
    }
}
