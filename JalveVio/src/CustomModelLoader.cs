/*
 * Loads a batch of custom 3D model files through TriLib's asynchronous loader and notifies the
 * caller once every media in the batch has finished. A media counts as finished whether it loaded,
 * failed validation or raised an error. Each loaded model is reparented under the spawn parent,
 * renamed, moved with its descendants onto layer 9, stored in the caller's pool and hidden.
 * Progress callbacks record the latest media and value, which UpdateProgress forwards as a UI
 * event each time it is polled.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using TriLib;
using UnityEngine;

public class CustomModelLoader
{
    /// <summary>
    /// Completion flag per media. It is never cleared, so a media passed again in a later
    /// LoadModels call makes Add throw.
    /// </summary>
    private Dictionary<CustomModelMedia, bool> status = new Dictionary<CustomModelMedia, bool>();

    private Dictionary<CustomModelMedia, CustomModelHolder> pool;
    private CustomModelMedia loadInProgressMedia;
    private float loadInProgressValue;

    private Action onComplete;

    public void LoadModels(List<CustomModelMedia> medias, GameObject spawnParent, Action onComplete, Dictionary<CustomModelMedia, CustomModelHolder> pool)
    {
        this.onComplete = onComplete;
        this.pool = pool;

        // Every entry is registered as false before any load starts, so a media that finishes
        // immediately cannot make the dictionary look complete early.
        foreach (var media in medias)
        {
            status.Add(media, false);
        }

        foreach (var media in medias)
        {
            LoadModel(media, spawnParent);
        }
    }

    private void MarkModelLoaded(CustomModelMedia media)
    {
        status[media] = true;

        // Returns at the first unfinished media, so completion fires only once all flags are true.
        foreach (var key in status.Keys)
        {
            if(!status[key])
            {
                return;
            }
        }

        // With a null callback, the load-ended event is not sent either.
        if(onComplete != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_CustomModelLoadEnded());
            onComplete();
        }
    }

    private void LoadModel(CustomModelMedia customModelMedia, GameObject spawnParent)
    {
        var mediaValidity = CustomModelManager.Instance.MediaIsValid(customModelMedia.mediaPath);
        if (!mediaValidity.isValid)
        {
            // An invalid path still counts as finished, so the rest of the batch can complete.
            MarkModelLoaded(customModelMedia);
            return;
        }

        using (var loader = new AssetLoaderAsync())
        {
            // All available options for loading the object
            var assetLoaderOptions = AssetLoaderOptions.CreateInstance();
            assetLoaderOptions.UseOriginalPositionRotationAndScale = true;
            assetLoaderOptions.DontLoadAnimations = true;
            assetLoaderOptions.DontLoadCameras = true;
            assetLoaderOptions.DontLoadLights = true;
            assetLoaderOptions.DontLoadSkinning = true;

            // This default applies when the file has no UnitScaleFactor metadata. When it does, a
            // value of 2.54 becomes 0.0254.
            float loadedScaleFactor = 0.01f;

            MetadataProcessedHandle metadataProcessed = (metadataType, metadataIndex, metadataKey, metadataValue) =>
            {
                if(metadataKey == "UnitScaleFactor")
                {
                    loadedScaleFactor = Convert.ToSingle(metadataValue);
                    loadedScaleFactor *= 0.01f;
                }
            };
            loader.OnMetadataProcessed += metadataProcessed;

            // This event will be called when your object has fully loaded
            ObjectLoadedHandle objectLoaded = loadedGameObject =>
            {
                // An initialized media treats scaleFactor as a percentage: 100 gives a scale of 1
                // on each axis. Otherwise the imported scale is multiplied by the metadata factor.
                if (customModelMedia.initialized)
                {
                    loadedGameObject.transform.localScale = new Vector3(customModelMedia.scaleFactor * 0.01f, customModelMedia.scaleFactor * 0.01f, customModelMedia.scaleFactor * 0.01f);
                }
                else
                {
                    loadedGameObject.transform.localScale *= loadedScaleFactor;
                }
                // Only the first child of the wrapper is kept. Destroying the wrapper also
                // destroys any other children it has.
                var child = loadedGameObject.transform.GetChild(0).gameObject;
                child.transform.SetParent(spawnParent.transform);

                GameObject.Destroy(loadedGameObject);

                loadedGameObject = child;

                ///apply a nice name
                loadedGameObject.name = customModelMedia.mediaPath.GetName(includeExtension: true);

                //crawl the object and set it to be on the custom model layer
                CustomModelHolder rootCustomModelHolder = new CustomModelHolder(null, 0, loadedGameObject);
                List<CustomModelHolder> listToCheck = new List<CustomModelHolder>
                {
                    rootCustomModelHolder
                };
                // The root plus all of its descendants, so every object gets the layer.
                listToCheck.AddRange(rootCustomModelHolder.GetAllChildrenRecursiveAsOrderedList());

                foreach (var childHolder in listToCheck)
                {
                    childHolder.associatedGameobject.gameObject.layer = 9;
                }

                // The pool receives a new holder, not the one used for the layer walk. Add throws
                // if this media is already pooled.
                pool.Add(customModelMedia, new CustomModelHolder(null, 0, loadedGameObject));
                loadedGameObject.SetActive(false);

                ///now tell the loader we are complete
                MarkModelLoaded(customModelMedia);
            };

            // You can use AssimpInterop.ProgressCallback to create your own loading bar
            AssimpInterop.ProgressCallback progressCallback = progress =>
            {
                loadInProgressMedia = customModelMedia;
                // Maps loader progress 0.5–1 onto 0–1 and clamps it, so 0.75 becomes 0.5 and
                // anything at or below 0.5 becomes 0.
                loadInProgressValue = Mathf.InverseLerp(0.5f, 1.0f, progress);
            };

            // Loading the model is as easy as provide the correct Path. The material and texture paths will be handled inside the AssetLoader.
            loader.LoadFromFile(customModelMedia.mediaPath.GetPath(true), assetLoaderOptions, spawnParent, objectLoaded, exception => MarkModelLoaded(customModelMedia), progressCallback);
        }
    }

    public void UpdateProgress()
    {
        // Nothing is reported until at least one progress callback has run.
        if(loadInProgressMedia == null)
        {
            return;
        }
        EventsManager.Instance.SendEvent(new UIEvent_CustomModelLoadProgressed(loadInProgressMedia, loadInProgressValue));
    }
}
