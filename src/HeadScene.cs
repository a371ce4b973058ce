/*
 * After a 0.3-second delay, turns off vSync, sets a full-screen resolution 1280 pixels high and
 * loads the Title scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HeadScene : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Invoke("NextScene", 0.3f);
    }

    void NextScene()
    {
        QualitySettings.vSyncCount = 0;

        float hieghtValue = Screen.height;
        float widthValue = Screen.width;

        // Keeps the screen's aspect ratio: a 1080×1920 screen becomes 720×1280.
        float CalScreenWidth = widthValue * 1280 / hieghtValue;
        Screen.SetResolution((int)CalScreenWidth, 1280, true, 60);

        SceneManager.LoadSceneAsync("Title");
    }
}
