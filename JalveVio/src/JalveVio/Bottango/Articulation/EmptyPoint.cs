/*
 * A structure part with no visible geometry. Attaching a view adds the empty-point view component
 * and a default name when the name is empty, then hands on to the base attach.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// An empty point that has no view representation
    /// </summary>
    public class EmptyPoint : Structure
    {
        public override void AttachView(GameObject instantiatedPrefab, PartSpawnArguments arguments)
        {
            partView = instantiatedPrefab.AddComponent<StrctureEmptyPointView>();

            // Only an empty name is replaced, so any name already set is kept.
            if (Name == string.Empty)
            {
                Name = "Empty Point";
            }
            base.AttachView(instantiatedPrefab, arguments);
        }

        public override Part CreateDuplicate()
        {
            return new EmptyPoint();
        }
    }
}
