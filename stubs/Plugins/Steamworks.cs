// Stand-in for Steamworks.NET: a Steam client that is always running and keeps this app's stats and achievements in memory.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct CGameID
    {
        ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }

        public static explicit operator ulong(CGameID id)
        {
            return id.m_GameID;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct UserAchievementIconFetched_t
    {
        public string m_rgchAchievementName;
    }

    /// <summary>
    /// A handler for one callback type. Create registers it; SteamAPI.RunCallbacks hands it every
    /// posted result of its type.
    /// </summary>
    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> cb = new Callback<T>();
            cb.m_Func = func;
            SteamAPI.Register(typeof(T), param => cb.m_Func((T)param));
            return cb;
        }
    }

    public static class SteamAPI
    {
        static bool s_running;
        static readonly Dictionary<Type, List<Action<object>>> s_handlers = new Dictionary<Type, List<Action<object>>>();
        static readonly Queue<object> s_posted = new Queue<object>();

        /// <summary>
        /// The stand-in client is always there and logged in.
        /// </summary>
        public static bool Init()
        {
            // Steamworks' Init fails when no Steam client is running; this one never fails.
            s_running = true;
            return true;
        }

        public static void Shutdown()
        {
            s_running = false;
            s_posted.Clear();
        }

        internal static bool IsSteamRunning()
        {
            return s_running;
        }

        /// <summary>
        /// Delivers the results posted so far, in order, to the handlers of their type.
        /// </summary>
        public static void RunCallbacks()
        {
            int n = s_posted.Count;
            for (int i = 0; i < n; i++)
            {
                object param = s_posted.Dequeue();
                List<Action<object>> list;
                if (!s_handlers.TryGetValue(param.GetType(), out list))
                    continue;
                foreach (Action<object> h in list.ToArray())
                    h(param);
            }
        }

        internal static void Register(Type t, Action<object> handler)
        {
            List<Action<object>> list;
            if (!s_handlers.TryGetValue(t, out list))
            {
                list = new List<Action<object>>();
                s_handlers[t] = list;
            }
            list.Add(handler);
        }

        internal static void Post(object param)
        {
            s_posted.Enqueue(param);
        }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// Steam reports the running app's own ID; this stub always gives 1, which is also what
        /// GameID puts into every posted result.
        /// </summary>
        internal const uint AppID = 1;
        internal const uint IconSize = 64;

        public static AppId_t GetAppID()
        {
            return new AppId_t(AppID);
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            if (!SteamUserStats.IsIcon(iImage))
            {
                pnWidth = pnHeight = 0;
                return false;
            }
            pnWidth = pnHeight = IconSize;
            return true;
        }

        /// <summary>
        /// Icons are plain squares: gold for an unlocked achievement, grey for a locked one.
        /// </summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            if (!SteamUserStats.IsIcon(iImage) || nDestBufferSize < IconSize * IconSize * 4)
                return false;
            bool unlocked = iImage % 2 == 0;
            for (int p = 0; p < IconSize * IconSize * 4; p += 4)
            {
                pubDest[p + 0] = unlocked ? (byte)255 : (byte)96;
                pubDest[p + 1] = unlocked ? (byte)200 : (byte)96;
                pubDest[p + 2] = unlocked ? (byte)40 : (byte)96;
                pubDest[p + 3] = 255;
            }
            return true;
        }
    }

    public static class SteamUserStats
    {
        // What the app has registered with Steam: its float stats and its achievements (id, name, description).
        static readonly string[] s_statNames = { "stat_total_time", "stat_total_score", "stat_penalties", "stat_landings", "stat_takeoffs" };
        static readonly string[,] s_achievements = {
            { "award_100_landings", "100 landings", "Land 100 airplanes." },
            { "award_250_landings", "250 landings", "Land 250 airplanes." },
            { "award_500_landings", "500 landings", "Land 500 airplanes." },
            { "award_100_takeoffs", "100 takeoffs", "Clear 100 airplanes for takeoff." },
            { "award_250_takeoffs", "250 takeoffs", "Clear 250 airplanes for takeoff." },
            { "award_500_takeoffs", "500 takeoffs", "Clear 500 airplanes for takeoff." },
            { "award_10_hours", "First 10 hours", "Play for 10 hours." },
            { "award_100_hours", "First 100 hours", "Play for 100 hours." },
            { "award_250_hours", "First 250 hours", "Play for 250 hours." },
        };

        /// <summary>
        /// Kept in memory only and lost when the process ends, unlike Steam, which keeps a user's
        /// stats and achievements on its servers between sessions.
        /// </summary>
        static readonly Dictionary<string, float> s_stats = new Dictionary<string, float>();
        static readonly HashSet<string> s_achieved = new HashSet<string>();
        static readonly List<string> s_unstored = new List<string>();

        static ulong GameID()
        {
            return (ulong)new CGameID(SteamUtils.GetAppID());
        }

        static int AchievementIndex(string name)
        {
            for (int i = 0; i < s_achievements.GetLength(0); i++)
                if (s_achievements[i, 0] == name)
                    return i;
            return -1;
        }

        static bool IsStat(string name)
        {
            return Array.IndexOf(s_statNames, name) >= 0;
        }

        internal static bool IsIcon(int iImage)
        {
            return iImage > 0 && iImage <= s_achievements.GetLength(0) * 2;
        }

        /// <summary>
        /// Answers through a UserStatsReceived_t on the next RunCallbacks.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsSteamRunning())
                return false;
            UserStatsReceived_t cb = new UserStatsReceived_t();
            cb.m_nGameID = GameID();
            // The result here is always OK, whereas Steam can answer this request with a failure
            // code.
            cb.m_eResult = EResult.k_EResultOK;
            SteamAPI.Post(cb);
            return true;
        }

        /// <summary>
        /// Answers with a UserAchievementStored_t for each achievement unlocked since the last
        /// store, then a UserStatsStored_t.
        /// </summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.IsSteamRunning())
                return false;
            foreach (string name in s_unstored)
            {
                UserAchievementStored_t ach = new UserAchievementStored_t();
                ach.m_nGameID = GameID();
                ach.m_rgchAchievementName = name;
                SteamAPI.Post(ach);
            }
            s_unstored.Clear();
            UserStatsStored_t cb = new UserStatsStored_t();
            cb.m_nGameID = GameID();
            cb.m_eResult = EResult.k_EResultOK;
            SteamAPI.Post(cb);
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamAPI.IsSteamRunning())
                return false;
            s_stats.Clear();
            if (bAchievementsToo)
            {
                s_achieved.Clear();
                s_unstored.Clear();
            }
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            if (!IsStat(pchName))
                return false;
            s_stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (!IsStat(pchName))
                return false;
            s_stats[pchName] = fData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = s_achieved.Contains(pchName);
            return AchievementIndex(pchName) >= 0;
        }

        public static bool SetAchievement(string pchName)
        {
            if (AchievementIndex(pchName) < 0)
                return false;
            if (s_achieved.Add(pchName))
                s_unstored.Add(pchName);
            return true;
        }

        /// <summary>
        /// "name" and "desc" give the registered title and description; anything else gives "".
        /// </summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            int i = AchievementIndex(pchName);
            if (i < 0)
                return "";
            if (pchKey == "name")
                return s_achievements[i, 1];
            if (pchKey == "desc")
                return s_achievements[i, 2];
            return "";
        }

        /// <summary>
        /// The icon handle of the achievement as it stands: odd while locked, even once unlocked,
        /// 0 for an unknown name.
        /// </summary>
        public static int GetAchievementIcon(string pchName)
        {
            int i = AchievementIndex(pchName);
            if (i < 0)
                return 0;
            // Steam returns 0 while an icon is still downloading and posts
            // UserAchievementIconFetched_t later; this stub never posts that struct and always
            // gives a handle at once. For example, index 2 gives 5 while locked and 6 once
            // unlocked.
            return i * 2 + (s_achieved.Contains(pchName) ? 2 : 1);
        }
    }
}
