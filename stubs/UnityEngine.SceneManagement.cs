// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): destroys every scene object
// not kept by DontDestroyOnLoad, then builds the scene that the host registered under the name.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.Load(sceneName);
        }
    }
}
