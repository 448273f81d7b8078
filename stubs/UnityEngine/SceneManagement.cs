// Stand-in for UnityEngine.SceneManagement: scenes are built by the host in sceneLoaded; loading one
// at the end of the frame clears every object that DontDestroyOnLoad did not keep.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        private static string _active = "";
        private static string _pending;

        /// <summary>Raised once the old objects are gone; the host builds the scene's objects here.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = _active };

        public static void LoadScene(string pSceneName) => _pending = pSceneName;

        internal static void LoadPending()
        {
            if (_pending == null) return;
            string vName = _pending;
            _pending = null;
            Engine.ClearScene();
            _active = vName;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            Engine.Activate();
        }

        internal static void Reset()
        {
            _active = "";
            _pending = null;
            sceneLoaded = null;
        }
    }
}
