// Stand-in for Unity's scene management: the active scene and its root objects.
using System.Linq;

namespace UnityEngine.SceneManagement;

/// <summary>
/// Any Scene lists the same roots here; Unity keeps each scene's roots apart.
/// </summary>
public struct Scene
{
    public GameObject[] GetRootGameObjects() => GameObject.s_roots.Where(go => go).ToArray();
}

public static class SceneManager
{
    public static Scene GetActiveScene() => new Scene();
}
