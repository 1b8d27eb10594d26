// Stand-in for the Unity player's frame loop: scene loading, FixedUpdate/Update/LateUpdate, coroutines, time, end-of-frame Destroy.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        static readonly Stopwatch s_clock = new Stopwatch();
        static double s_lastFrame;

        // -batchmode: frames run as fast as they go, each 1/60 s of game time; otherwise they are paced to the clock.
        public static bool batchMode
        {
            get { return Time.s_virtualRealtime; }
            set { Time.s_virtualRealtime = value; }
        }

        // Called at the start of each frame, before any script runs (the console player feeds its input here).
        public static event Action frameStarting;

        public static bool quitRequested { get { return Application.s_quitRequested; } }

        // Loads the first scene now and runs frames until Application.Quit.
        public static void Run(int firstSceneBuildIndex)
        {
            LoadFirstScene(firstSceneBuildIndex);
            while (!Application.s_quitRequested) Frame();
            Quit();
        }

        public static void LoadFirstScene(int sceneBuildIndex)
        {
            SceneManagement.SceneManager.LoadScene(sceneBuildIndex);
            SceneManagement.SceneManager.LoadPending();
        }

        // Runs frames until the game time has advanced by that many seconds (or the game quits).
        public static void RunFor(float seconds)
        {
            float end = Time.s_unscaledTime + seconds;
            while (Time.s_unscaledTime < end && !Application.s_quitRequested) Frame();
        }

        // Tests: a fresh start in the same process. Every object goes (the DontDestroyOnLoad ones too, with OnDisable
        // and OnDestroy); the scene asked for, the quit request, the keys and the time scale are cleared.
        public static void Reset()
        {
            Networking.NetworkLoop.Reset();
            DestroyAll();
            SceneManagement.SceneManager.s_pendingIndex = -1;
            Application.s_quitRequested = false;
            Input.Reset();
            ConsolePointer.Reset();
            Time.timeScale = 1f;
        }

        // The end of the game: OnApplicationQuit to every script, then every object goes (OnDisable, OnDestroy, as
        // when a scene unloads), and the preferences are saved.
        public static void Quit()
        {
            ForEachScript(mb => Messages.Send(mb, "OnApplicationQuit"), false);
            DestroyAll();
            PlayerPrefs.Save();
        }

        static void DestroyAll()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in GameObject.s_all)
                if (!go.m_destroyed && go.m_transform.m_parent == null) roots.Insert(0, go);
            Lifecycle.DestroyObjects(roots);
            Lifecycle.FlushDestroyed();
        }

        static bool s_paced;

        // While a network peer runs, batch-mode frames follow the clock too: both peers share real time.
        static float NextStep()
        {
            if (batchMode && !Networking.NetworkLoop.active)
            {
                s_paced = false;
                return 1f / 60f;
            }
            if (!s_clock.IsRunning) s_clock.Start();
            if (!s_paced)
            {
                s_paced = true;
                s_lastFrame = s_clock.Elapsed.TotalSeconds;
            }
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = s_lastFrame + 1.0 / fps - s_clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = s_clock.Elapsed.TotalSeconds;
            float dt = (float)(now - s_lastFrame);
            s_lastFrame = now;
            return Math.Min(dt, 1f / 3f);
        }

        // One frame, in Unity's order.
        public static void Frame()
        {
            SceneManagement.SceneManager.LoadPending();
            if (frameStarting != null) frameStarting();

            float step = NextStep();
            Time.s_unscaledDeltaTime = step;
            Time.s_deltaTime = step * Time.timeScale;
            Time.s_unscaledTime += step;
            Time.s_time += Time.s_deltaTime;

            // what the network peers sent: spawns, state, commands, messages
            Networking.NetworkLoop.Receive();

            Lifecycle.RunPendingStarts();

            // fixed steps up to the new game time
            bool stepped = false;
            Time.s_inFixedStep = true;
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                stepped = true;
                ForEachScript(mb => Messages.Send(mb, "FixedUpdate"), true);
                Physics.StepTriggers();
                Coroutines.Run(CoroutinePhase.FixedUpdate);
            }
            Time.s_inFixedStep = false;
            // with the game paused no step runs, but WaitForFixedUpdate still completes
            if (!stepped && Time.timeScale == 0f) Coroutines.Run(CoroutinePhase.FixedUpdate);

            Lifecycle.RunPendingStarts();
            ForEachScript(mb => Messages.Send(mb, "Update"), true);
            Coroutines.Run(CoroutinePhase.Update);
            ForEachScript(mb => Messages.Send(mb, "LateUpdate"), true);
            Coroutines.Run(CoroutinePhase.EndOfFrame);

            Lifecycle.FlushDestroyed();
            // the server's dirty state goes out
            Networking.NetworkLoop.Update();
            Input.EndFrame();
            Time.s_frameCount++;
        }

        // Every active and enabled script, in creation order (only those that ran Start when started is set).
        static void ForEachScript(Action<MonoBehaviour> action, bool started)
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed || !mb.m_enabled || !mb.m_onEnableCalled) continue;
                    if (started && !mb.m_started) continue;
                    action(mb);
                }
            }
        }
    }
}
