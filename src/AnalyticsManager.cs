/*
 * Scene singleton, found on first access with FindObjectOfType and then cached, that holds the
 * public GoogleAnalyticsV4 reference for other code to reach.
 */
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    private static AnalyticsManager instance;
    public static AnalyticsManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(AnalyticsManager)) as AnalyticsManager;
            }
            return instance;
        }
    }

    public GoogleAnalyticsV4 googleAnalytics;
}
