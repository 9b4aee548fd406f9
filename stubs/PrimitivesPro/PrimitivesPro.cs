// Stand-in for PrimitivesPro (procedural meshes): Create makes a GameObject with a MeshFilter and a
// MeshRenderer and the primitive component holding its dimensions; no geometry is generated.
using UnityEngine;

namespace PrimitivesPro.Primitives
{
    public enum NormalsType
    {
        Face = 0,
        Vertex,
        Unset
    }

    public enum PivotPosition
    {
        Bottom = 0,
        Center
    }
}

namespace PrimitivesPro.GameObjects
{
    using PrimitivesPro.Primitives;

    public abstract class BaseObject : MonoBehaviour
    {
        public NormalsType normalsType;
        public PivotPosition pivotPosition;

        /// <summary>Rebuilds the mesh from the current fields; the stand-in keeps an empty mesh.</summary>
        public virtual void GenerateGeometry()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh == null)
            {
                filter.sharedMesh = new Mesh();
            }
        }

        protected static T CreateObject<T>(string name, NormalsType normals, PivotPosition pivot) where T : BaseObject
        {
            GameObject go = new GameObject(name);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            T primitive = go.AddComponent<T>();
            primitive.normalsType = normals;
            primitive.pivotPosition = pivot;
            return primitive;
        }
    }

    public class Sphere : BaseObject
    {
        public float radius;
        public int segments;
        public float hemisphere;
        public float innerRadius;
        public float slice;

        public static Sphere Create(float radius, int segments, float hemisphere, float innerRadius, float slice, NormalsType normals, PivotPosition pivot)
        {
            Sphere sphere = CreateObject<Sphere>("Sphere", normals, pivot);
            sphere.radius = radius;
            sphere.segments = segments;
            sphere.hemisphere = hemisphere;
            sphere.innerRadius = innerRadius;
            sphere.slice = slice;
            // The size fields shape nothing in this stub, so the mesh stays empty with zero bounds
            // whatever the radius, whereas PrimitivesPro would build a sphere mesh of that size.
            sphere.GenerateGeometry();
            return sphere;
        }
    }

    public class RoundedCube : BaseObject
    {
        public float width;
        public float height;
        public float length;
        public int segments;
        public float roundness;

        public static RoundedCube Create(float width, float height, float length, int segments, float roundness, NormalsType normals, PivotPosition pivot)
        {
            RoundedCube cube = CreateObject<RoundedCube>("RoundedCube", normals, pivot);
            cube.width = width;
            cube.height = height;
            cube.length = length;
            cube.segments = segments;
            cube.roundness = roundness;
            cube.GenerateGeometry();
            return cube;
        }
    }

    public class SuperEllipsoid : BaseObject
    {
        public float width;
        public float height;
        public float length;
        public int segments;
        public float n1;
        public float n2;

        public static SuperEllipsoid Create(float width, float height, float length, int segments, float n1, float n2, NormalsType normals, PivotPosition pivot)
        {
            SuperEllipsoid ellipsoid = CreateObject<SuperEllipsoid>("SuperEllipsoid", normals, pivot);
            ellipsoid.width = width;
            ellipsoid.height = height;
            ellipsoid.length = length;
            ellipsoid.segments = segments;
            ellipsoid.n1 = n1;
            ellipsoid.n2 = n2;
            ellipsoid.GenerateGeometry();
            return ellipsoid;
        }
    }
}
