namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Base of the undo steps that change a structure part's shape, such as its size.
    /// </summary>
    public abstract class StructureCommandState : PartCommandState
    {
    }
}
