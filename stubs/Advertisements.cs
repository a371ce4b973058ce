// Stand-in for the Unity Ads plug-in (classic UnityEngine.Advertisements API): no ad is ever ready, so none shows.
// Not the plug-in.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady(string placementId) => false;

        public static void Show(string placementId)
        {
            Debug.Log("Ads: no ad to show for " + placementId);
        }
    }
}
