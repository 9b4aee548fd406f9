/*
 * Structure view for an empty point: it has no colliders, a fixed zoom scale of 1, no size fields
 * and no user-facing color.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;

public class StrctureEmptyPointView : JalveVio.Bottango.ArticulationView.StructureView
{

    public override void Configure(PartSpawnArguments arguments)
    {
        // The empty list is set before base.Configure runs.
        partColliders = new List<Collider>();

        base.Configure(arguments);
    }

    public override float GetZoomScale()
    {
        return 1;
    }

    public override int GetNumberOfSizeFields()
    {
        return 0;
    }

    public override bool HasUserFacingColor()
    {
        return false;
    }
}
