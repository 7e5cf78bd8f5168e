/*
 * Stand-in for Unity's scene manager: only the active scene's name, which LoadScene changes.
 */
namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public static class SceneManager
{
    private static Scene activeScene;

    public static Scene GetActiveScene() => activeScene;

    public static void LoadScene(string sceneName) => activeScene = new Scene { name = sceneName };
}
