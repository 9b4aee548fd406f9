using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;

public static class VersionConverterFactory
{
    public static IVersonConverter GetVersonConverter(string version)
    {
        switch (version)
        {
            case "pre0":
                return new VersionConverter_Pre0();
            case "0":
                return new VersionConverter_0();
            case "1":
                return new VersionConverter_1();
            case "2":
                return new VersionConverter_2();
            case "3":
                return new VersionConverter_3();
            case "4":
                return new VersionConverter_4();
            case "5":
                return new VersionConverter_5();
            case "6": //DO NOT EDIT. Update saveLoad!!
                return new VersionConverter_6();

            default:
                Debug.LogWarning("could not cross reference version. Did you forget to update factory?");
                return new VersionConverter_Pre0();
        }
    }
}

public abstract class BaseVersionConverter : IVersonConverter
{
    public virtual ProjectHolder UpconvertRecursive(JObject jObject)
    {
        ConvertToNext(jObject);
        IVersonConverter nextConverter = GetNextConverter();
        while(nextConverter != null)
        {
            nextConverter.ConvertToNext(jObject);
            nextConverter = nextConverter.GetNextConverter();
        }

        return JsonConvert.DeserializeObject<ProjectHolder>(jObject.ToString());
    }

    public abstract void ConvertToNext(JObject jObject);

    public abstract IVersonConverter GetNextConverter();

    protected abstract string MyVersion { get; }

    public virtual int GetNextRefId(JObject jObject)
    {
        List<int> refIds = new List<int>();
        if (jObject.Property("$id") != null)
        {
            refIds.Add((int)jObject["$id"]);
        }

        foreach (JToken token in jObject.Descendants())
        {
            if (token is JObject)
            {
                if ((token as JObject).Property("$id") != null)
                {
                    refIds.Add((int)token["$id"]);
                }
            }
        }

        refIds.Sort();
        if (refIds.Count == 0)
        {
            return 1;
        }


        return refIds[refIds.Count - 1] + 1;
    }

    public void Rename(JObject parent, string oldName, string newName)
    {
        List<string> newPropOrder = new List<string>();
        List<JToken> jTokensInOrder = new List<JToken>();
        foreach (var prop in parent.Properties())
        {
            if (prop.Name == oldName)
            {
                JObject currentValue = new JObject();
                foreach (var currentProp in (parent.GetValue(oldName) as JObject).Properties())
                {
                    currentValue.Add(currentProp.Name, currentProp.Value);
                }

                jTokensInOrder.Add(currentValue);
                newPropOrder.Add(newName);
            }
            else
            {
                jTokensInOrder.Add(parent.GetValue(prop.Name));
                newPropOrder.Add(prop.Name);
            }

        }


        parent.RemoveAll();
        for (int i = 0; i < newPropOrder.Count; i++)
        {
            parent.Add(newPropOrder[i], jTokensInOrder[i]);
        }
    }
}
