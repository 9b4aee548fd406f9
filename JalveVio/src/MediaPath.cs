/*
 * Stores a media file path relative to the save file's directory when the file lies under it, and
 * as given otherwise; only path and local are serialized to JSON. GetPath rebuilds the full or
 * shortened form. UpdatePathOnSaveFileChangedDirectory re-evaluates the stored form after the save
 * file moves. Equality compares full paths.
 */
using Newtonsoft.Json;
using System;
using System.IO;

public class MediaPath
{
    public string path;
    public bool local;

    [JsonIgnore]
    string truncatedDirectory = string.Empty; //root save directory - empty if not local path

    public MediaPath(string path)
    {
        local = PathIsLocal(path);
        if (local)
        {
            truncatedDirectory = GetSaveFileDirectory();
            // Strips the directory prefix. For example, with save directory C:\Show,
            // C:\Show\audio\a.wav is stored as \audio\a.wav, and GetPath(true) concatenates the
            // two back together.
            this.path = path.Remove(0, truncatedDirectory.Length);
        }
        else
        {
            this.path = path;
        }
    }

    public MediaPath() //needed for Json serialization
    {
        // Records the current save directory, so a local path read from JSON can be turned back
        // into a full path if the save file later moves.
        truncatedDirectory = Path.GetDirectoryName(StudioSaveLoad.FilePath);
    }

    public string GetPath(bool fullPath)
    {
        
        if (fullPath)
        {
            if (local)
            {
                return GetSaveFileDirectory() + path;
            }
            else
            {
                return path;
            }
        }
        else
        {
            if (local)
            {
                // The short form shows local paths with a "..." in place of the save directory.
                return "..." + path;
            }
            else
            {
                return path;
            }
        }
    }

    private string GetSaveFileDirectory()
    {
        if (StudioSaveLoad.FilePathExists)
        {
            return Path.GetDirectoryName(StudioSaveLoad.FilePath);
        }
        else
        {
            return string.Empty;
        }
    }

    private bool PathIsLocal(string path)
    {
        string studioDirectory = GetSaveFileDirectory();
        // With no save file there is nothing to be relative to, so every path stays as given.
        if (studioDirectory == string.Empty)
        {
            return false;
        }

        string pathDir = Path.GetDirectoryName(path);
        // A string prefix test on the file's directory against the save directory.
        return (pathDir.Contains(studioDirectory) && pathDir.StartsWith(studioDirectory));
    }

    public void UpdatePathOnSaveFileChangedDirectory()
    {
        if (local)
        {
            // A local path whose save directory has changed is converted back to a full path using
            // the directory it was stored against. A path that is not local is instead tested
            // again against the current directory.
            if (GetSaveFileDirectory() != truncatedDirectory)
            {
                local = false;
                path = truncatedDirectory + path;
            }
        }
        else
        {
            local = PathIsLocal(path);
            if (local)
            {
                truncatedDirectory = GetSaveFileDirectory();
                path = path.Remove(0, truncatedDirectory.Length);
            }
        }
    }

    public string GetName(bool includeExtension)
    {
        if (includeExtension)
        {
            return Path.GetFileName(path);
        }
        else
        {
            return Path.GetFileNameWithoutExtension(path);
        }
    }

    public string GetExtension()
    {
        return Path.GetExtension(path);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        else
        {
            // Compares full paths, so a local MediaPath and a full MediaPath naming the same file
            // are equal.
            return ((obj as MediaPath).GetPath(true) == GetPath(true));
        }
    }

    public override string ToString()
    {
        return GetPath(true);
    }

    override public int GetHashCode()
    {
        return base.GetHashCode();
    }

    public static bool operator ==(MediaPath a, MediaPath b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        // Casting to object keeps these null checks from calling this operator recursively; two
        // nulls already returned true through ReferenceEquals.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return a.GetPath(true) == b.GetPath(true);
    }

    public static bool operator !=(MediaPath a, MediaPath b)
    {
        return !(a == b);
    }
}
