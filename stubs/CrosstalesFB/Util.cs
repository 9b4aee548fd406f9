// Stand-in for the Crosstales.FB.Util namespace: callers import it but use nothing from it, so it
// only has to exist.
namespace Crosstales.FB.Util
{
    internal static class Placeholder
    {
    }
}
