/*
 * Carries what a part view's Configure receives: the part, its parent, local placement, an
 * optional index, and children to reparent.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PartSpawnArguments
{
    public Part parent;
    public Part part;
    public bool isNew;
    public Vector3 localPos;
    public Quaternion localRot;
    public int? desiredIndex = null;
    public List<Part> childrenToReparent = new List<Part>();
}
