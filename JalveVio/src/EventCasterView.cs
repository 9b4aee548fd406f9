/*
 * Base for event caster parts. Configure spawns the caster prefab under modelParent, gives it a
 * thin box collider as the only part collider, and adds a billboard that faces the camera.
 * Subclasses implement UpdateView to push driver targets into the prefab. Selection changes are
 * passed to the prefab as well.
 */
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using UnityEngine;

public abstract class EventCasterView : PartView
{
    protected BoxCollider boxCollider;
    protected EventCasterViewPrefab casterView;

    public abstract void UpdateView(IAnimatableDriverTarget driverTarget);


    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        GameObject casterGameObject = Instantiate(partSerializationDepot.eventModelPrefab, modelParent.transform);
        casterView = casterGameObject.GetComponent<EventCasterViewPrefab>();
        casterView.Configure(part as EventCaster);

        boxCollider = casterGameObject.AddComponent<BoxCollider>();
        // Dividing by the prefab's x scale keeps the collider at 0.2 by 1.0 by 0.01 in the
        // parent's units. For example, a prefab scale of 0.5 gives a local size of 0.4 by 2 by
        // 0.02.
        float scale = casterGameObject.transform.localScale.x;
        boxCollider.size = new Vector3(0.2f / scale, 1.0f / scale, 0.01f / scale);

        partColliders = new List<Collider>() { boxCollider };

        StudioBillboard billboard = modelParent.gameObject.AddComponent<StudioBillboard>();
        billboard.target = CameraControl.Instance.GetCamera().transform;
    }

    public override float GetZoomScale()
    {
        return 1.0f;
    }

    public override int GetNumberOfSizeFields()
    {
        return 0;
    }


    public override bool HasUserFacingColor()
    {
        return false;
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        casterView.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        casterView.SetUnselected();
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }
}
