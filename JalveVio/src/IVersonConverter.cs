/*
 * Each converter converts a JObject one step and returns the next in line.
 */
using Newtonsoft.Json.Linq;
using JalveVio.Bottango.Articulation;

public interface IVersonConverter
{

    ProjectHolder UpconvertRecursive(JObject jObject);

    void ConvertToNext(JObject jObject);
    IVersonConverter GetNextConverter();
}
