/*
 * Loads custom models through CustomModelLoader into a pool with one top-level holder per media.
 * It then serves clones and measurements from those pooled instances. Only one load may run at a
 * time: LoadModels sets loadInProgress, LateUpdate polls the loader each frame, and the completion
 * handler clears both. Clones are instantiated next to the pooled model and keep their world pose.
 * The measurement and scale methods read the pooled instance and require the media to be loaded
 * already.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class CustomModelSpawner : MonoBehaviour
{
    [SerializeField]
    GameObject spawnParent;
    /// <summary>
    /// The loader fills this pool; in the code here, entries are removed only by DisposeModel.
    /// </summary>
    Dictionary<CustomModelMedia, CustomModelHolder> pool = new Dictionary<CustomModelMedia, CustomModelHolder>();

    CustomModelLoader modelLoader;
    bool loadInProgress = false;
    public void LoadModels(List<CustomModelMedia> models, Action onComplete)
    {
        // A rejected call logs an error and returns without invoking onComplete.
        if(loadInProgress)
        {
            Debug.LogError("Attempting to load models while load already in progress"); 
            return;
        }

        // Added after the caller's handlers, so the loader state is reset once the caller's
        // completion code has run.
        onComplete += () => 
        {
            loadInProgress = false;
            modelLoader = null;
        };

        modelLoader = new CustomModelLoader();
        loadInProgress = true;
        modelLoader.LoadModels(models, spawnParent, onComplete, pool);
    }


    public bool ModelIsLoaded(CustomModelMedia media)
    {
        return pool.ContainsKey(media);
    }

    /// <summary>
    /// Returns null when the media has no pooled instance.
    /// </summary>
    CustomModelHolder CacheModel(CustomModelMedia customModelMedia) 
    {
        if (!pool.ContainsKey(customModelMedia))
        {
            return null;
        }
        else
        {
            return pool[customModelMedia];
        }
    }

    void FinishLoadModel(GameObject loadedGameObject) 
    {
    }

    void UpdateLoadProgress(float progress) 
    {
        Debug.Log(progress);
    }



    public void DisposeModel(CustomModelMedia media) // call this when done with a model instance
    {
        if (pool.ContainsKey(media)) 
        {
            // Destroys the pooled object and forgets the entry, so ModelIsLoaded then returns
            // false for this media.
            Destroy(pool[media].associatedGameobject.gameObject);
            pool.Remove(media);
        }
    }

    public CustomModelHolder GetTopLevelHolder(CustomModelMedia customModelMedia) 
    {
        return CacheModel(customModelMedia);
    }

    public CustomModelHolder GetModelCloneWithPathOrigin(CustomModelMedia customModelMedia, ModelInternalPath splitPointOrigin)
    {
        CustomModelHolder topLevelClone = CloneModelHolder(customModelMedia, splitPointOrigin);
        if (topLevelClone == null)
            return null;

        // When the origin is not a collapse point, the game objects of the clone's child holders
        // are destroyed immediately. A collapse point keeps them, so its subtree comes along.
        if (!customModelMedia.PointIsCollapsePoint(splitPointOrigin))
        {
            foreach (CustomModelHolder child in topLevelClone.children)
            {
                DestroyImmediate(child.associatedGameobject);
            }
            return topLevelClone;
        }
        else
        {
            return topLevelClone;
        }
    }

    CustomModelHolder CloneModelHolder(CustomModelMedia media, ModelInternalPath splitPoint) 
    {
        CustomModelHolder cachedInstance = CacheModel(media);
        if (cachedInstance == null) return null;
        // Finds the holder for the split path inside the pooled hierarchy; if no such node exists,
        // the method returns null.
        CustomModelHolder cachedInstanceSplitPoint = cachedInstance.GetInternalCustomModelHolderForPath(splitPoint);

        if (cachedInstanceSplitPoint != null)
        {
            // Passing true for worldPositionStays keeps the copy at the source node's world
            // position, rotation and scale, even under the model's parent.
            GameObject newGameobject = Instantiate(cachedInstanceSplitPoint.associatedGameobject, 
                cachedInstance.associatedGameobject.transform.parent, true); // we don't want a reference to the model just in case
            // Strips the seven-character "(Clone)" suffix that Unity's Instantiate appends to the
            // name.
            newGameobject.name = newGameobject.name.Remove(newGameobject.name.Length - 7);
            // The copy is activated whatever the state of its source object.
            newGameobject.SetActive(true);
            return new CustomModelHolder(null, 0, newGameobject); 
        }

        return null;
    }

    public Vector3 GetExpectedLocalPositionOfPath(CustomModelMedia modelMedia, ModelInternalPath target, ModelInternalPath relativeParent)
    {
        // modelMedia must already be pooled; CacheModel returns null otherwise, and the next line
        // dereferences the result.
        CustomModelHolder topLevelInstance = CacheModel(modelMedia);
        CustomModelHolder targetCustomModelHolder = topLevelInstance.GetInternalCustomModelHolderForPath(target);
        CustomModelHolder relativeParentCustomModelHolder = topLevelInstance.GetInternalCustomModelHolderForPath(relativeParent);

        // Example: parent lossyScale 2 and target 4 world units along the parent's x axis.
        // InverseTransformPoint gives 2, and scaling by 2 yields 4.
        return Vector3.Scale(relativeParentCustomModelHolder.associatedGameobject.transform.InverseTransformPoint(targetCustomModelHolder.associatedGameobject.transform.position), 
            relativeParentCustomModelHolder.associatedGameobject.transform.lossyScale); // correct for if any nodes are scaled
    }

    // this generates the base quaternion we see as euler in the editor. 
    public Quaternion GetExpectedLocalRotationOfPath(CustomModelMedia modelMedia, ModelInternalPath target, ModelInternalPath relativeParent)
    {
        CustomModelHolder topLevelInstance = CacheModel(modelMedia);
        CustomModelHolder targetCustomModelHolder = topLevelInstance.GetInternalCustomModelHolderForPath(target);
        CustomModelHolder relativeParentCustomModelHolder = topLevelInstance.GetInternalCustomModelHolderForPath(relativeParent);

        // Removing the parent's world rotation leaves the target's rotation relative to the
        // parent. For example, both at 90° about Y gives identity.
        return Quaternion.Inverse(relativeParentCustomModelHolder.associatedGameobject.transform.rotation) * targetCustomModelHolder.associatedGameobject.transform.rotation;
    }


    public float GetScaleFactor(CustomModelMedia modelMedia) 
    {
        // Only the x component is read; SetScaleFactor always writes all three axes equally.
        // Example: localScale 1.5 reads as 150.
        return CacheModel(modelMedia).associatedGameobject.transform.localScale.x * 100;
    }



    public void SetScaleFactor(CustomModelMedia modelMedia, float newScale) 
    {
        // Stored scale is the factor divided by 100, so 150 becomes a uniform localScale of 1.5.
        newScale /= 100f;
        CacheModel(modelMedia).associatedGameobject.transform.localScale = new Vector3(newScale, newScale, newScale);
    }

    private void LateUpdate()
    {
        if(loadInProgress) 
        { 
            // Polls the loader once per frame; the completion handler set in LoadModels ends
            // polling by clearing loadInProgress.
            modelLoader.UpdateProgress();
        }
    }

    private class ModelLoadStatus
    {
        public List<CustomModelMedia> allLoadingMedia = new List<CustomModelMedia>();
    }
}
