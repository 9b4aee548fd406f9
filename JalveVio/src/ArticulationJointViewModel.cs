/*
 * Drives the marker for one articulation joint: an axis pointer, a rotation or translation hint, a
 * sphere and a center-of-mass target. Configure stores the joint and hides the center-of-mass
 * target. SetAxis then turns the pointer and picks which hint shows. The other methods toggle,
 * move or scale these child objects on their own. The center-of-mass target stays hidden until
 * ShowCenterOfMass is called.
 */
using UnityEngine;

public class ArticulationJointViewModel : MonoBehaviour
{
    public Transform directionTransform;
    public GameObject hintParent;
    public GameObject rotationHint;
    public GameObject translationHint;
    public GameObject sphere;
    public GameObject nodeCenterOfMassTarget;
    public Transform modelParent;
    private ArticulationJoint articulationJoint;

    ArticulationJoint.AxisType axis;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void Configure(ArticulationJoint joint)
    {
        this.articulationJoint = joint;
        nodeCenterOfMassTarget.SetActive(false);
    }

    public void SetAxis(ArticulationJoint.AxisType axis)
    {
        this.axis = axis;

        // The pointer's rest direction is local +Y, which is why the Y axes get identity. X axes
        // turn it -90 degrees about Z, which carries +Y onto +X. Z axes turn it 90 degrees about
        // X, which carries +Y onto +Z. The position and rotation variants of an axis share a
        // direction.
        switch (axis)
        {
            case ArticulationJoint.AxisType.PosX:
            case ArticulationJoint.AxisType.RotX:
                directionTransform.localRotation = Quaternion.Euler(0, 0, -90);
                break;
            case ArticulationJoint.AxisType.PosY:
            case ArticulationJoint.AxisType.RotY:
                directionTransform.localRotation = Quaternion.Euler(0, 0, 0);
                break;
            case ArticulationJoint.AxisType.PosZ:
            case ArticulationJoint.AxisType.RotZ:
                directionTransform.localRotation = Quaternion.Euler(90, 0, 0);
                break;
        }

        // Position axes show only the translation hint and rotation axes only the rotation hint,
        // so after any listed axis exactly one hint is active.
        switch (axis)
        {
            case ArticulationJoint.AxisType.PosX:
            case ArticulationJoint.AxisType.PosY:
            case ArticulationJoint.AxisType.PosZ:
                rotationHint.SetActive(false);
                translationHint.SetActive(true);
                break;
            case ArticulationJoint.AxisType.RotX:
            case ArticulationJoint.AxisType.RotY:
            case ArticulationJoint.AxisType.RotZ:
                rotationHint.SetActive(true);
                translationHint.SetActive(false);
                break;
        }
    }

    public void ShowHint()
    {
        hintParent.SetActive(true);
    }

    public void HideHint()
    {
        hintParent.SetActive(false);
    }

    /// <summary>
    /// One uniform scale is applied to both hints and the sphere, so a size of 2 gives (2, 2, 2).
    /// The pointer and the center-of-mass target keep their own scale.
    /// </summary>
    public void UpdateSize(float size)
    {
        rotationHint.transform.localScale = new Vector3(size, size, size);
        translationHint.transform.localScale = new Vector3(size, size, size);
        sphere.transform.localScale = new Vector3(size, size, size);
    }

    public void ShowCenterOfMass(Vector3 localPosition)
    {
        nodeCenterOfMassTarget.SetActive(true);
        nodeCenterOfMassTarget.transform.localPosition = localPosition;
    }

    public void HideCenterOfMass()
    {
        nodeCenterOfMassTarget.SetActive(false);
    }

    /// <summary>
    /// Moves the target without changing whether it is visible, unlike ShowCenterOfMass.
    /// </summary>
    public void UpdateCenterOfMassPosition(Vector3 localPosition)
    {
        nodeCenterOfMassTarget.transform.localPosition = localPosition;
    }
}
