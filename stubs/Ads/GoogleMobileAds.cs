// Stand-in for the Google Mobile Ads SDK: only its namespace, which the game imports and does not
// use. A namespace is visible to another assembly only if it holds a type, hence the marker.
namespace GoogleMobileAds.Api
{
    internal static class NamespaceMarker
    {
    }
}
