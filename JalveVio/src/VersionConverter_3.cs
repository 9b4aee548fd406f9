using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version 3 save up to version 4. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_3 : BaseVersionConverter
{
    public const string VERSION = "3";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_4.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_4();
    }
}
