/*
 * Sets up a custom motor's view by placing its model prefab, then adding a box collider and
 * highlight renderers before color and size are applied.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomMotorView : MotorView
{
    protected override Vector3 originalColliderSize => new Vector3(.3f, .2f, .3f);
    protected override Vector3 originalColliderPosition => new Vector3(0f, -.02f, 0f);

    public override void Configure(PartSpawnArguments arguments)
    {
        // This comes before base.Configure, which looks up the MotorViewPrefab among the children
        // and would find nothing without the model.
        modelView = Instantiate(partSerializationDepot.customMotorModelPrefab, modelParent.transform).transform;

        base.Configure(arguments);

        boxCollider = gameObject.AddComponent<BoxCollider>();
        partColliders = new List<Collider>() { boxCollider };
        meshRenderers = GetComponentsInChildren<MeshRenderer>().ToList();
        highlight.SetRenderers(meshRenderers.ToArray());
        UpdateColor();
        UpdateViewSize();
    }
}
