/*
 * Plain data record pairing a model path with a position and rotation offset applied to that
 * node's pivot.
 */
using UnityEngine;

public class CustomModelPivotOffset
{
    public ModelInternalPath path;
    public Vector3 positionOffset;
    public Quaternion rotationOffset;
    public CustomModelPivotOffset(ModelInternalPath path, Vector3 positionOffset, Quaternion rotationOffset) 
    {
        this.path = path;
        this.positionOffset = positionOffset;
        this.rotationOffset = rotationOffset;
    }

    public CustomModelPivotOffset() { }
}
