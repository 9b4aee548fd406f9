/*
 * Models a movable joint part with a signed offset range along one chosen axis, animated through a
 * driver object built at init or restore time. A joint may be tied to one motor through a link.
 * While linked, its home movement and its sibling list come from that motor rather than from its
 * own offsets. The driver must exist before AddMotorJointLink is called, because linking
 * immediately expresses the driver's home target. Cloning runs CreateDuplicate and then
 * DeepCopyFieldsOntoPart, which carries over the offsets and the axis.
 */
using UnityEngine;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;

public class ArticulationJoint : Part, IAnimatable
{
    /// <summary>
    /// The setters are private and the values are serialized, so outside code changes the range
    /// through ModifyOffset, which may flip the other bound's sign.
    /// </summary>
    [JsonProperty] public float offsetMin { get; private set; }
    [JsonProperty] public float offsetMax { get; private set; }

    public enum AxisType { PosX, PosY, PosZ, RotX, RotY, RotZ };
    public AxisType axis;

    /// <summary>
    /// Not serialized; InitAsRestored rebuilds it when it is still null after loading.
    /// </summary>
    [JsonIgnore] private ArticulationJointAnimatableDriver animatableDriver;


    /// <summary>
    /// Null when unlinked. Set by AddMotorJointLink and cleared by RemoveJointLink; clearing does
    /// not re-express any target.
    /// </summary>
    public MotorJointLink motorLink;
    public PhysicsChainNode associatedNode; //used for Skeletal Dynamics

    public enum OffsetType { Home, Minimum, Maximum };

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);

        Color = new Color(143f / 255f, 38f / 255f, 242f / 255f);
        axis = AxisType.RotY;
        //defaults to 1,1,1 in part scale instead of local scale

        Size = Vector3.one;

        // New joints start with the symmetric range -45 to 45, so an offset of 0 sits exactly at
        // the middle.
        offsetMin = -45f;
        offsetMax = 45f;

        animatableDriver = new ArticulationJointAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        if(animatableDriver == null)
            animatableDriver = new ArticulationJointAnimatableDriver(this);

        base.InitAsRestored();
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<ArticulationJointView>();

        // Only an unnamed joint gets a default name; any existing name is kept.
        if (Name == string.Empty)
        {
            if (ModelInternalPath == null)
            {
                //this happens when an old file is migrated
                Name = "Joint";
            }
            else
            {
                Name = "Joint " + ModelInternalPath.GetName();
            }
        }

        base.AttachView(instantiatedView, arguments);
    }

    public void AddMotorJointLink(MotorJointLink link)
    {
        motorLink = link;
        // Linking immediately pushes the driver's home target. This needs animatableDriver to be
        // set by InitAsNew or InitAsRestored first.
        animatableDriver.ExpressTarget(animatableDriver.GetHomeTarget());
    }

    public void RemoveJointLink()
    {
        motorLink = null;
    }

    public void ModifyOffset(float newValue, OffsetType offset)
    {
        if (offset == OffsetType.Home)
        {
            Debug.LogError("Cannot offset home");
            return;
        }

        if (offset == OffsetType.Minimum)
        {
            // Example: with offsetMax 45, setting the minimum to 30 flips the maximum to -45 so
            // the two bounds keep opposite signs. A zero on either side leaves the other bound
            // untouched.
            if ((offsetMax > 0 && newValue > 0) || (offsetMax < 0 && newValue < 0))
                offsetMax *= -1;
            offsetMin = newValue;
        }
        else
        {
            if ((offsetMin > 0  && newValue > 0) || (offsetMin < 0 && newValue < 0))
                offsetMin *= -1;
            offsetMax = newValue;
        }
    }

    /// <summary>
    /// Returns every other joint linked to the same motor, excluding this one; an unlinked joint
    /// gets an empty list.
    /// </summary>
    public System.Collections.Generic.List<ArticulationJoint> GetSiblings()
    {
        System.Collections.Generic.List<ArticulationJoint> joints = new System.Collections.Generic.List<ArticulationJoint> ();

        if(motorLink == null)
        {
            return joints;
        }

        foreach (var jointLink in motorLink.motor.jointLinks)
        {
            if (jointLink.articulationJoint != this)
            {
                joints.Add(jointLink.articulationJoint);
            }
        }

        return joints;
    }

    public override Part CreateDuplicate()
    {
        return new ArticulationJoint();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);

        (clone as ArticulationJoint).offsetMin = offsetMin;
        (clone as ArticulationJoint).offsetMax = offsetMax;
        (clone as ArticulationJoint).axis = axis;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new MovementAnimationTrack(this, parentClip, false);
    }

    public float GetHomeMovement()
    {
        if (motorLink != null)
        {
            return motorLink.GetHomeMovement();
        }
        else
        {
            // Without a motor, home is where 0 falls inside the offset range, as a 0..1 fraction.
            // A range of -45..45 gives 0.5 and -10..30 gives 0.25. Mathf.InverseLerp clamps, so a
            // range that does not contain 0 gives 0 or 1.
            return Mathf.InverseLerp(offsetMin, offsetMax, 0);
        }
    }
}
