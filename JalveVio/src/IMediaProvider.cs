/*
 * Contract for a source of media paths: list them, check validity, rename, remove and add; renames
 * can optionally register a command.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.Networking;

public interface IMediaProvider
{
    List<MediaPath> GetAllMedia();

    MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath);

    void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand);

    void RemoveMedia(MediaPath mediaPath);

    void AddMediaFromPath(MediaPath mediaPath);
}
