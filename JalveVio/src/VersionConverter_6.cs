using Newtonsoft.Json.Linq;

/// <summary>
/// The current save version, the end of the chain: it changes nothing and hands on to no one.
/// </summary>
public class VersionConverter_6 : BaseVersionConverter
{
    public const string VERSION = "6";
    protected override string MyVersion { get { return VERSION; } }

    public override void ConvertToNext(JObject jObject)
    {
    }

    public override IVersonConverter GetNextConverter()
    {
        return null;
    }
}
