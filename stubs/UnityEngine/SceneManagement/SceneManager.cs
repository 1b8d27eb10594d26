// Stand-in for UnityEngine.SceneManagement: scenes are code the host registers by build index and name; LoadScene
// builds the new scene at the next frame after destroying what is not DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly int m_buildIndex;

        internal Scene(int buildIndex) { m_buildIndex = buildIndex; }

        public int buildIndex { get { return m_buildIndex; } }

        public string name
        {
            get
            {
                SceneManager.Entry e = SceneManager.FindEntry(m_buildIndex);
                return e != null ? e.name : "";
            }
        }

        public bool isLoaded { get { return m_buildIndex == SceneManager.s_activeIndex; } }

        public bool IsValid() { return SceneManager.FindEntry(m_buildIndex) != null; }
    }

    public static class SceneManager
    {
        internal sealed class Entry
        {
            public int buildIndex;
            public string name;
            public Action build;
        }

        static readonly List<Entry> s_scenes = new List<Entry>();

        // The scene whose objects are being made; new GameObjects belong to it.
        internal static int s_activeIndex;
        // The scene LoadScene asked for, built by the runtime at the next frame (-1: none).
        internal static int s_pendingIndex = -1;

        // Host: registers the code that creates a scene's objects.
        public static void AddScene(int buildIndex, string name, Action build)
        {
            s_scenes.RemoveAll(e => e.buildIndex == buildIndex);
            s_scenes.Add(new Entry { buildIndex = buildIndex, name = name, build = build });
        }

        internal static Entry FindEntry(int buildIndex)
        {
            return s_scenes.Find(e => e.buildIndex == buildIndex);
        }

        // After a scene was built and its objects woke (Awake, OnEnable), before their Start.
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings { get { return s_scenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_activeIndex); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (FindEntry(sceneBuildIndex) == null)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_pendingIndex = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Entry e = s_scenes.Find(s => string.Equals(s.name, sceneName, StringComparison.OrdinalIgnoreCase));
            if (e == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_pendingIndex = e.buildIndex;
        }

        // Runtime: if a scene was asked for, destroys the old scene's objects and builds the new one. True when it did.
        internal static bool LoadPending()
        {
            if (s_pendingIndex < 0) return false;
            Entry e = FindEntry(s_pendingIndex);
            s_pendingIndex = -1;
            // The old scene goes as a whole: all its scripts get OnDisable, then OnDestroy, before any is gone. Unity
            // leaves the order of the roots open; here the last made go first, so what a scene makes first (Game,
            // the managers) is still there for the OnDestroy of what was made after it (the windows saving state).
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in GameObject.s_all)
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
                    roots.Insert(0, go);
            Lifecycle.DestroyObjects(roots);
            s_activeIndex = e.buildIndex;
            try
            {
                e.build();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            if (sceneLoaded != null)
            {
                try
                {
                    sceneLoaded(new Scene(e.buildIndex), LoadSceneMode.Single);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            return true;
        }
    }
}
