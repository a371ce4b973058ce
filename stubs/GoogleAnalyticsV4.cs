// Stand-in for GoogleAnalyticsV4, the component of the Google Analytics Plugin for Unity: each call writes one
// log line, nothing is sent. Not the plug-in.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.Log("GA event: " + eventCategory + "/" + eventAction + "/" + eventLabel + "/" + value);
    }

    public void LogScreen(string title)
    {
        Debug.Log("GA screen: " + title);
    }
}
