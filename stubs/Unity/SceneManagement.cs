// A plain stand-in for part of the Unity engine (scene loading), not the engine.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The engine builds the scene at the end of the current frame; the operation is then done.
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestScene(sceneName);
    }
}
