using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version 1 save up to version 2. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_1 : BaseVersionConverter
{
    public const string VERSION = "1";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_2.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_2();
    }
}
