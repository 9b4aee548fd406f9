namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Which offset of the selected joint the transform tools edit; None when no offset is being
    /// edited.
    /// </summary>
    public enum JointOffsetTarget
    {
        None,
        JointVisual
    }
}
