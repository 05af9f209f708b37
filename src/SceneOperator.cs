using UnityEngine.SceneManagement;

namespace EntityCreator
{
    public static class SceneOperator
    {
        // Set while a scene change is under way, so only one transition starts.
        public static bool lockScene;

        public static void HideScene(string sceneName)
        {
            if (SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                SceneManager.UnloadSceneAsync(sceneName);
            }
        }
    }
}
