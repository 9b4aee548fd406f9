using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version pre0 save up to version 0. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_Pre0 : BaseVersionConverter
{
    public const string VERSION = "pre0";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_0.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_0();
    }
}
