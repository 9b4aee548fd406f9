/*
 * Sets up a servo's view by placing the servo model before the shared motor setup. It then adds a
 * box collider with the servo's own extents, collects the highlight renderers, and applies color
 * and size.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServoView : MotorView
{
    protected override Vector3 originalColliderSize => new Vector3(.2f, .3f, .3f);
    protected override Vector3 originalColliderPosition => new Vector3(0f, -.1f, 0f);

    public override void Configure(PartSpawnArguments arguments)
    {
        modelView = Instantiate(partSerializationDepot.servoModelPrefab, modelParent.transform).transform;

        base.Configure(arguments);

        boxCollider = gameObject.AddComponent<BoxCollider>();
        partColliders = new List<Collider>() { boxCollider };
        meshRenderers = GetComponentsInChildren<MeshRenderer>().ToList();
        highlight.SetRenderers(meshRenderers.ToArray());
        UpdateColor();
        UpdateViewSize();
    }
}
