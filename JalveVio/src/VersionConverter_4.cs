using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version 4 save up to version 5. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_4 : BaseVersionConverter
{
    public const string VERSION = "4";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_5.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_5();
    }
}
