using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version 0 save up to version 1. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_0 : BaseVersionConverter
{
    public const string VERSION = "0";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_1.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_1();
    }
}
