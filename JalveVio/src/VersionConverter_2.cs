using Newtonsoft.Json.Linq;

/// <summary>
/// Carries a version 2 save up to version 3. Only the version is raised: its field changes are not known.
/// </summary>
public class VersionConverter_2 : BaseVersionConverter
{
    public const string VERSION = "2";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
        jObject[StudioSaveLoad.SAVE_VERSION_KEY] = VersionConverter_3.VERSION;
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_3();
    }
}
