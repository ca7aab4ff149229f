// Part of the stand-in for the Unity engine: the scene manager's namespace, which two data ports
// import; no member of it is called.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
