/*
 * Sets up a stepper's view by placing the stepper model before the shared motor setup. It then
 * adds a box collider with the stepper's own extents, collects the highlight renderers, and
 * applies color and size.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StepperView : MotorView
{
    protected override Vector3 originalColliderSize => new Vector3(.3f, .35f, .3f);
    protected override Vector3 originalColliderPosition => new Vector3(0f, -.06f, 0f);

    public override void Configure(PartSpawnArguments arguments)
    {
        modelView = Instantiate(partSerializationDepot.stepperModelPrefab, modelParent.transform).transform;

        base.Configure(arguments);

        boxCollider = gameObject.AddComponent<BoxCollider>();
        partColliders = new List<Collider>() { boxCollider };
        meshRenderers = GetComponentsInChildren<MeshRenderer>().ToList();
        highlight.SetRenderers(meshRenderers.ToArray());
        UpdateColor();
        UpdateViewSize();
    }
}
