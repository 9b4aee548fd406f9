using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version 5 save up to version 6. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_5 : BaseVersionConverter
{
    public const string VERSION = "5";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_6.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_6();
    }
}
