// Stand-in for TriLib (model loader): AssetLoaderAsync reads a Wavefront OBJ on a background thread,
// then on the engine loop builds a wrapper GameObject whose child 0 is the model, with one child per
// `o`/`g` group carrying a MeshFilter (its mesh) and a MeshRenderer. It reports progress, raises the
// UnitScaleFactor metadata (1: OBJ has no units) and then calls onAssetLoaded. A file that cannot be
// read or is not an OBJ goes to onError, or to Debug.LogError when no error callback is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Reads only OBJ positions and faces, and never uses the options argument, where TriLib
    /// imports many formats through Assimp and applies the options it is given.
    /// </summary>
    public delegate void ObjectLoadedHandle(GameObject loadedGameObject);

    public delegate void MetadataProcessedHandle(AssimpMetadataType metadataType, uint metadataIndex, string metadataKey, object metadataValue);

    public delegate void ObjectLoadErrorHandle(Exception exception);

    public enum AssimpMetadataType
    {
        Bool = 0,
        Int32,
        UInt64,
        Float,
        Double
    }

    public static class AssimpInterop
    {
        public delegate void ProgressCallback(float progress);
    }

    public class AssetLoaderOptions
    {
        public bool UseOriginalPositionRotationAndScale;
        public bool DontLoadAnimations;
        public bool DontLoadCameras;
        public bool DontLoadLights;
        public bool DontLoadSkinning;

        public static AssetLoaderOptions CreateInstance()
        {
            return new AssetLoaderOptions();
        }
    }

    public class AssetLoaderAsync : IDisposable
    {
        public event MetadataProcessedHandle OnMetadataProcessed;

        /// <summary>
        /// Starts loading the file; the callbacks come later on the engine loop's thread (progress
        /// also from the loading thread).
        /// </summary>
        public void LoadFromFile(string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null,
            ObjectLoadedHandle onAssetLoaded = null, ObjectLoadErrorHandle onError = null, AssimpInterop.ProgressCallback progressCallback = null)
        {
            MetadataProcessedHandle metadataHandler = OnMetadataProcessed;
            Thread thread = new Thread(() =>
            {
                ObjModel model;
                try
                {
                    model = ObjModel.Read(filename, progressCallback);
                }
                catch (Exception e)
                {
                    EngineLoop.Post(() =>
                    {
                        if (onError != null)
                        {
                            onError(e);
                        }
                        else
                        {
                            Debug.LogError("Could not load model \"" + filename + "\": " + e.Message);
                        }
                    });
                    return;
                }
                EngineLoop.Post(() =>
                {
                    GameObject wrapper = model.Build(wrapperGameObject);
                    metadataHandler?.Invoke(AssimpMetadataType.Double, 0, "UnitScaleFactor", 1.0);
                    progressCallback?.Invoke(1f);
                    onAssetLoaded?.Invoke(wrapper);
                });
            });
            thread.IsBackground = true;
            thread.Name = "TriLib loader";
            thread.Start();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The groups of an OBJ file, each with its own vertices and triangles.</summary>
    internal class ObjModel
    {
        private class Group
        {
            public string name;
            public readonly List<Vector3> vertices = new List<Vector3>();
            public readonly List<int> triangles = new List<int>();
            public readonly Dictionary<int, int> remap = new Dictionary<int, int>();
        }

        private string name;
        private readonly List<Group> groups = new List<Group>();

        public static ObjModel Read(string path, AssimpInterop.ProgressCallback progress)
        {
            if (!string.Equals(Path.GetExtension(path), ".obj", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only Wavefront OBJ files can be loaded.");
            }
            string[] lines = File.ReadAllLines(path);
            ObjModel model = new ObjModel { name = Path.GetFileNameWithoutExtension(path) };
            List<Vector3> positions = new List<Vector3>();
            Group group = null;
            for (int i = 0; i < lines.Length; i++)
            {
                if (progress != null && i % 1000 == 0)
                {
                    progress(0.9f * i / lines.Length);
                }
                string line = lines[i];
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                switch (parts[0])
                {
                    case "v":
                        if (parts.Length < 4)
                        {
                            throw new InvalidDataException("Line " + (i + 1) + ": a vertex needs three coordinates.");
                        }
                        // OBJ is right-handed and Unity left-handed, so x is mirrored.
                        positions.Add(new Vector3(-ParseFloat(parts[1], i), ParseFloat(parts[2], i), ParseFloat(parts[3], i)));
                        break;
                    case "o":
                    case "g":
                        group = new Group { name = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : model.name };
                        model.groups.Add(group);
                        break;
                    case "f":
                        if (group == null)
                        {
                            group = new Group { name = model.name };
                            model.groups.Add(group);
                        }
                        AddFace(group, parts, positions, i);
                        break;
                }
            }
            model.groups.RemoveAll(g => g.triangles.Count == 0);
            if (model.groups.Count == 0)
            {
                throw new InvalidDataException("The file holds no faces.");
            }
            return model;
        }

        private static void AddFace(Group group, string[] parts, List<Vector3> positions, int line)
        {
            List<int> corners = new List<int>();
            for (int p = 1; p < parts.Length; p++)
            {
                string indexText = parts[p].Split('/')[0];
                if (!int.TryParse(indexText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
                {
                    throw new InvalidDataException("Line " + (line + 1) + ": bad face index \"" + parts[p] + "\".");
                }
                int global = index > 0 ? index - 1 : positions.Count + index;
                if (global < 0 || global >= positions.Count)
                {
                    throw new InvalidDataException("Line " + (line + 1) + ": face index " + index + " is out of range.");
                }
                if (!group.remap.TryGetValue(global, out int local))
                {
                    local = group.vertices.Count;
                    group.vertices.Add(positions[global]);
                    group.remap.Add(global, local);
                }
                corners.Add(local);
            }
            // A fan of triangles, wound the other way because x was mirrored.
            for (int c = 1; c + 1 < corners.Count; c++)
            {
                group.triangles.Add(corners[0]);
                group.triangles.Add(corners[c + 1]);
                group.triangles.Add(corners[c]);
            }
        }

        private static float ParseFloat(string text, int line)
        {
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                throw new InvalidDataException("Line " + (line + 1) + ": bad number \"" + text + "\".");
            }
            return value;
        }

        /// <summary>Makes the wrapper (under parent) holding the model root, which holds the groups.</summary>
        public GameObject Build(GameObject parent)
        {
            GameObject wrapper = new GameObject(name + " (wrapper)");
            if (parent != null)
            {
                wrapper.transform.SetParent(parent.transform, false);
            }
            GameObject root = new GameObject(name);
            root.transform.SetParent(wrapper.transform, false);
            foreach (Group group in groups)
            {
                GameObject child = new GameObject(group.name);
                child.transform.SetParent(root.transform, false);
                // Each mesh gets only positions and triangles, and its renderer gets no material;
                // TriLib also imports the normals, texture coordinates and materials a file has.
                Mesh mesh = new Mesh();
                mesh.name = group.name;
                mesh.vertices = group.vertices.ToArray();
                mesh.triangles = group.triangles.ToArray();
                mesh.RecalculateBounds();
                child.AddComponent<MeshFilter>().sharedMesh = mesh;
                child.AddComponent<MeshRenderer>();
            }
            return wrapper;
        }
    }
}
