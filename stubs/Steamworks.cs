// Stand-in for Steamworks.NET with the Steam client and its servers, kept in process: the local user
// and other users' names, int stats and achievements, the leaderboards that a run defines, remote
// storage files, their shares as UGC and UGC downloads. Calls complete on the next RunCallbacks, as
// Steam's do, or once a run's latency has passed; SteamStandIn holds what a run sets (the client off,
// forced IO failures, latency) and what the calls keep.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
  /// <summary>
  /// Each call that has a result runs its work at once through SteamStandIn.Call and parks the
  /// result under a counter-numbered handle with a due time. CallResult.Set pairs that handle with
  /// a delegate, and RunCallbacks hands the result over once the due time has passed and a delegate
  /// is waiting. Events such as stats received go through Post to every Callback of their type on
  /// the next RunCallbacks. Leaderboard, download and UGC handles are one-based positions in their
  /// lists.
  /// </summary>
  public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultFileNotFound = 9 }
  public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal }
  public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }
  public enum EUGCReadAction { k_EUGCRead_Close = 2 }

  [Serializable]
  public struct CSteamID
  {
    public ulong m_SteamID;
    public CSteamID(ulong id) { m_SteamID = id; }
    public override string ToString() { return m_SteamID.ToString(); }
  }

  [Serializable]
  public struct UGCHandle_t
  {
    public static readonly UGCHandle_t Invalid = new UGCHandle_t(ulong.MaxValue);
    public ulong m_UGCHandle;
    public UGCHandle_t(ulong value) { m_UGCHandle = value; }
    public static explicit operator UGCHandle_t(ulong value) { return new UGCHandle_t(value); }
    public static bool operator ==(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle == b.m_UGCHandle; }
    public static bool operator !=(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle != b.m_UGCHandle; }
    public override bool Equals(object other) { return other is UGCHandle_t && this == (UGCHandle_t)other; }
    public override int GetHashCode() { return m_UGCHandle.GetHashCode(); }
    public override string ToString() { return m_UGCHandle.ToString(); }
  }

  public struct SteamAPICall_t
  {
    public ulong m_SteamAPICall;
    public override string ToString() { return m_SteamAPICall.ToString(); }
  }

  public struct SteamLeaderboard_t
  {
    public ulong m_SteamLeaderboard;
    public override string ToString() { return m_SteamLeaderboard.ToString(); }
  }

  public struct SteamLeaderboardEntries_t
  {
    public ulong m_SteamLeaderboardEntries;
    public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
  }

  public struct AppId_t
  {
    public uint m_AppId;
    public override string ToString() { return m_AppId.ToString(); }
  }

  public struct LeaderboardEntry_t
  {
    public CSteamID m_steamIDUser;
    public int m_nGlobalRank;
    public int m_nScore;
    public int m_cDetails;
    public UGCHandle_t m_hUGC;
  }

  public struct LeaderboardFindResult_t
  {
    public const int k_iCallback = 1104;
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public byte m_bLeaderboardFound;
  }

  public struct LeaderboardScoresDownloaded_t
  {
    public const int k_iCallback = 1105;
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
    public int m_cEntryCount;
  }

  public struct LeaderboardScoreUploaded_t
  {
    public const int k_iCallback = 1106;
    public byte m_bSuccess;
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public int m_nScore;
    public byte m_bScoreChanged;
    public int m_nGlobalRankNew;
    public int m_nGlobalRankPrevious;
  }

  public struct LeaderboardUGCSet_t
  {
    public const int k_iCallback = 1111;
    public EResult m_eResult;
    public SteamLeaderboard_t m_hSteamLeaderboard;
  }

  public struct RemoteStorageFileShareResult_t
  {
    public const int k_iCallback = 1307;
    public EResult m_eResult;
    public UGCHandle_t m_hFile;
  }

  public struct RemoteStorageDownloadUGCResult_t
  {
    public const int k_iCallback = 1317;
    public EResult m_eResult;
    public UGCHandle_t m_hFile;
    public AppId_t m_nAppID;
    public int m_nSizeInBytes;
    public string m_pchFileName;
    public ulong m_ulSteamIDOwner;
  }

  public struct UserStatsReceived_t { public EResult m_eResult; }
  public struct UserStatsStored_t { public EResult m_eResult; }

  /// <summary>Gets every event of its type that RunCallbacks delivers.</summary>
  public sealed class Callback<T>
  {
    public delegate void DispatchDelegate(T param);

    public static Callback<T> Create(DispatchDelegate func)
    {
      SteamStandIn.listeners.Add(new KeyValuePair<Type, Delegate>(typeof(T), func));
      return new Callback<T>();
    }
  }

  /// <summary>Gets the result of the call it was last set on.</summary>
  public sealed class CallResult<T>
  {
    public delegate void APIDispatchDelegate(T param, bool bIOFailure);
    APIDispatchDelegate func;

    public static CallResult<T> Create(APIDispatchDelegate func) { return new CallResult<T> { func = func }; }

    public void Set(SteamAPICall_t hAPICall)
    {
      // Setting the same CallResult on a second call keeps the first registration here, so both
      // results reach the delegate. In Steamworks.NET, Set cancels the earlier call.
      SteamStandIn.waiting[hAPICall.m_SteamAPICall] = (result, failure) => func((T)result, failure);
    }
  }

  public static class SteamAPI
  {
    public static bool Init() { return SteamStandIn.clientRunning; }

    /// <summary>Delivers the events and the results of the calls that have completed.</summary>
    public static void RunCallbacks()
    {
      foreach (Action post in SteamStandIn.events.ToArray())
      {
        SteamStandIn.events.Remove(post);
        post();
      }
      foreach (KeyValuePair<ulong, object> done in SteamStandIn.completed.ToArray())
      {
        Action<object, bool> deliver;
        if (UnityEngine.Time.time >= SteamStandIn.due[done.Key] && SteamStandIn.waiting.TryGetValue(done.Key, out deliver))
        {
          SteamStandIn.waiting.Remove(done.Key);
          SteamStandIn.completed.Remove(done.Key);
          deliver(done.Value, SteamStandIn.failed.Contains(done.Key));
        }
      }
    }
  }

  public static class SteamUser
  {
    public static CSteamID GetSteamID() { return SteamStandIn.localUser; }
  }

  public static class SteamFriends
  {
    public static string GetPersonaName() { return GetFriendPersonaName(SteamStandIn.localUser); }

    public static string GetFriendPersonaName(CSteamID steamIDFriend)
    {
      string name;
      return SteamStandIn.personaNames.TryGetValue(steamIDFriend.m_SteamID, out name) ? name : "[unknown]";
    }
  }

  public static class SteamUserStats
  {
    public static bool RequestCurrentStats()
    {
      SteamStandIn.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK });
      return true;
    }

    public static bool StoreStats()
    {
      SteamStandIn.storedStats = new Dictionary<string, int>(SteamStandIn.stats);
      SteamStandIn.storedAchievements = new Dictionary<string, bool>(SteamStandIn.achievements);
      SteamStandIn.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
      return true;
    }

    public static bool GetStat(string pchName, out int pData) { return SteamStandIn.stats.TryGetValue(pchName, out pData); }

    public static bool SetStat(string pchName, int nData)
    {
      if (!SteamStandIn.stats.ContainsKey(pchName))
        return false;
      SteamStandIn.stats[pchName] = nData;
      return true;
    }

    public static bool SetAchievement(string pchName)
    {
      if (!SteamStandIn.achievements.ContainsKey(pchName))
        return false;
      SteamStandIn.achievements[pchName] = true;
      return true;
    }

    public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
    {
      SteamStandIn.progressIndicated.Add(pchName + " " + nCurProgress + "/" + nMaxProgress);
      return true;
    }

    /// <summary>Resets the stats, and the achievements too when asked, on the server at once.</summary>
    public static bool ResetAllStats(bool bAchievementsToo)
    {
      foreach (string stat in SteamStandIn.stats.Keys.ToArray())
        SteamStandIn.stats[stat] = 0;
      foreach (string achievement in SteamStandIn.achievements.Keys.ToArray())
        SteamStandIn.achievements[achievement] &= !bAchievementsToo;
      SteamStandIn.storedStats = new Dictionary<string, int>(SteamStandIn.stats);
      SteamStandIn.storedAchievements = new Dictionary<string, bool>(SteamStandIn.achievements);
      return true;
    }

    public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
    {
      int index = SteamStandIn.boards.FindIndex(board => board.name == pchLeaderboardName);
      return SteamStandIn.Call(() => new LeaderboardFindResult_t
      {
        m_hSteamLeaderboard = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)(index + 1) },
        m_bLeaderboardFound = (byte)(index >= 0 ? 1 : 0)
      });
    }

    public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
    {
      return Download(hSteamLeaderboard, entry => entry.m_nGlobalRank >= nRangeStart && entry.m_nGlobalRank <= nRangeEnd);
    }

    /// <summary>Only the given users that are on the board.</summary>
    public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
    {
      return Download(hSteamLeaderboard, entry => prgUsers.Take(cUsers).Contains(entry.m_steamIDUser));
    }

    static SteamAPICall_t Download(SteamLeaderboard_t board, Func<LeaderboardEntry_t, bool> chosen)
    {
      return SteamStandIn.Call(() =>
      {
        SteamStandIn.downloads.Add(SteamStandIn.Board(board).entries.Where(chosen).ToList());
        return new LeaderboardScoresDownloaded_t
        {
          m_hSteamLeaderboard = board,
          m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = (ulong)SteamStandIn.downloads.Count },
          m_cEntryCount = SteamStandIn.downloads[SteamStandIn.downloads.Count - 1].Count
        };
      });
    }

    /// <summary>False past the downloaded count.</summary>
    public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
    {
      // The details array is left untouched here. Steam copies up to cDetailsMax of the entry's
      // stored details into it.
      List<LeaderboardEntry_t> entries = SteamStandIn.downloads[(int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1];
      pLeaderboardEntry = index < entries.Count ? entries[index] : default(LeaderboardEntry_t);
      return index < entries.Count;
    }

    /// <summary>Keep-best changes the user's entry only for a higher score; force-update always. A trusted board refuses a client's upload.</summary>
    public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
    {
      // The score details are ignored here, while Steam stores them with the entry.
      return SteamStandIn.Call(() =>
      {
        SteamStandIn.Leaderboard board = SteamStandIn.Board(hSteamLeaderboard);
        LeaderboardEntry_t entry = board.EntryOf(SteamStandIn.localUser);
        int previousRank = entry.m_nGlobalRank;
        bool changed = !board.trusted && (previousRank == 0 || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate || nScore > entry.m_nScore);
        if (changed)
          board.SetScore(SteamStandIn.localUser, nScore);
        return new LeaderboardScoreUploaded_t
        {
          m_bSuccess = (byte)(board.trusted ? 0 : 1),
          m_hSteamLeaderboard = hSteamLeaderboard,
          m_nScore = nScore,
          m_bScoreChanged = (byte)(changed ? 1 : 0),
          m_nGlobalRankNew = board.EntryOf(SteamStandIn.localUser).m_nGlobalRank,
          m_nGlobalRankPrevious = previousRank
        };
      });
    }

    /// <summary>Attaches the UGC to the local user's entry on the board.</summary>
    public static SteamAPICall_t AttachLeaderboardUGC(SteamLeaderboard_t hSteamLeaderboard, UGCHandle_t hUGC)
    {
      return SteamStandIn.Call(() =>
      {
        List<LeaderboardEntry_t> entries = SteamStandIn.Board(hSteamLeaderboard).entries;
        int index = entries.FindIndex(e => e.m_steamIDUser.m_SteamID == SteamStandIn.localUser.m_SteamID);
        if (index >= 0)
        {
          LeaderboardEntry_t entry = entries[index];
          entry.m_hUGC = hUGC;
          entries[index] = entry;
        }
        return new LeaderboardUGCSet_t { m_eResult = index >= 0 ? EResult.k_EResultOK : EResult.k_EResultFail, m_hSteamLeaderboard = hSteamLeaderboard };
      });
    }
  }

  public static class SteamRemoteStorage
  {
    public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
    {
      // FileWrite always succeeds here. Steam's FileWrite returns false when the write fails, for
      // example when it would exceed the user's storage quota.
      SteamStandIn.files[pchFile] = pvData.Take(cubData).ToArray();
      return true;
    }

    /// <summary>Shares a written file as UGC that other users can download.</summary>
    public static SteamAPICall_t FileShare(string pchFile)
    {
      return SteamStandIn.Call(() =>
      {
        byte[] data;
        if (!SteamStandIn.files.TryGetValue(pchFile, out data))
          return new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultFileNotFound };
        SteamStandIn.shares.Add(new SteamStandIn.Share { fileName = pchFile, data = data, owner = SteamStandIn.localUser });
        return new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultOK, m_hFile = new UGCHandle_t((ulong)SteamStandIn.shares.Count) };
      });
    }

    public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
    {
      return SteamStandIn.Call(() =>
      {
        SteamStandIn.Share share = SteamStandIn.ShareOf(hContent, false);
        if (share == null)
          return new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = hContent };
        share.downloaded = true;
        return new RemoteStorageDownloadUGCResult_t
        {
          m_eResult = EResult.k_EResultOK,
          m_hFile = hContent,
          m_nAppID = SteamStandIn.appId,
          m_nSizeInBytes = share.data.Length,
          m_pchFileName = share.fileName,
          m_ulSteamIDOwner = share.owner.m_SteamID
        };
      });
    }

    /// <summary>True only for UGC that has been downloaded.</summary>
    public static bool GetUGCDetails(UGCHandle_t hContent, out AppId_t pnAppID, out string ppchName, out int pnFileSizeInBytes, out CSteamID pSteamIDOwner)
    {
      SteamStandIn.Share share = SteamStandIn.ShareOf(hContent, true);
      pnAppID = SteamStandIn.appId;
      ppchName = share == null ? null : share.fileName;
      pnFileSizeInBytes = share == null ? 0 : share.data.Length;
      pSteamIDOwner = share == null ? default(CSteamID) : share.owner;
      return share != null;
    }

    public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
    {
      SteamStandIn.Share share = SteamStandIn.ShareOf(hContent, true);
      // The read action is ignored, so the content stays readable after a read with
      // k_EUGCRead_Close. In Steam, that action frees the downloaded content once it has been
      // read.
      int count = share == null ? 0 : Math.Max(0, Math.Min(cubDataToRead, share.data.Length - (int)cOffset));
      if (count > 0)
        Array.Copy(share.data, (int)cOffset, pvData, 0, count);
      return count;
    }
  }

  /// <summary>The Steam client and its servers: what a run sets and what the calls keep.</summary>
  public static class SteamStandIn
  {
    public class Leaderboard
    {
      public string name;
      public bool trusted;
      public List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();

      public LeaderboardEntry_t EntryOf(CSteamID user) { return entries.FirstOrDefault(e => e.m_steamIDUser.m_SteamID == user.m_SteamID); }

      /// <summary>Sets the user's score and ranks the board from the highest score down.</summary>
      public void SetScore(CSteamID user, int score)
      {
        LeaderboardEntry_t entry = EntryOf(user);
        entries.RemoveAll(e => e.m_steamIDUser.m_SteamID == user.m_SteamID);
        entry.m_steamIDUser = user;
        entry.m_nScore = score;
        entries.Add(entry);
        entries = entries.OrderByDescending(e => e.m_nScore).Select((e, i) => { e.m_nGlobalRank = i + 1; return e; }).ToList();
      }
    }

    internal class Share
    {
      public string fileName;
      public byte[] data;
      public CSteamID owner;
      public bool downloaded;
    }

    public static bool clientRunning;
    public static CSteamID localUser = new CSteamID(76561190000000001);
    public static AppId_t appId = new AppId_t { m_AppId = 480 };
    public static Dictionary<ulong, string> personaNames;
    public static HashSet<Type> ioFailures;
    public static float latency;
    public static Dictionary<string, int> stats, storedStats;
    public static Dictionary<string, bool> achievements, storedAchievements;
    public static List<string> progressIndicated;
    public static List<Leaderboard> boards;
    public static Dictionary<string, byte[]> files;
    internal static List<Share> shares;
    internal static List<List<LeaderboardEntry_t>> downloads;
    internal static List<KeyValuePair<Type, Delegate>> listeners;
    internal static List<Action> events;
    internal static Dictionary<ulong, object> completed;
    internal static Dictionary<ulong, float> due;
    internal static Dictionary<ulong, Action<object, bool>> waiting;
    internal static HashSet<ulong> failed;
    static ulong lastCall;

    static SteamStandIn() { Reset(); }

    /// <summary>A running client with no boards, stats or files.</summary>
    public static void Reset()
    {
      clientRunning = true;
      personaNames = new Dictionary<ulong, string> { { localUser.m_SteamID, "Player" } };
      ioFailures = new HashSet<Type>();
      latency = 0f;
      stats = new Dictionary<string, int>();
      achievements = new Dictionary<string, bool>();
      storedStats = new Dictionary<string, int>();
      storedAchievements = new Dictionary<string, bool>();
      progressIndicated = new List<string>();
      boards = new List<Leaderboard>();
      files = new Dictionary<string, byte[]>();
      shares = new List<Share>();
      downloads = new List<List<LeaderboardEntry_t>>();
      listeners = new List<KeyValuePair<Type, Delegate>>();
      events = new List<Action>();
      completed = new Dictionary<ulong, object>();
      due = new Dictionary<ulong, float>();
      waiting = new Dictionary<ulong, Action<object, bool>>();
      failed = new HashSet<ulong>();
    }

    public static Leaderboard DefineLeaderboard(string name)
    {
      Leaderboard board = new Leaderboard { name = name };
      boards.Add(board);
      return board;
    }

    internal static Leaderboard Board(SteamLeaderboard_t handle) { return boards[(int)handle.m_SteamLeaderboard - 1]; }

    internal static Share ShareOf(UGCHandle_t handle, bool downloaded)
    {
      ulong index = handle.m_UGCHandle - 1;
      return index < (ulong)shares.Count && (shares[(int)index].downloaded || !downloaded) ? shares[(int)index] : null;
    }

    /// <summary>A call whose result comes with the first RunCallbacks after the latency; a forced IO failure does no work.</summary>
    internal static SteamAPICall_t Call<T>(Func<T> work)
    {
      lastCall++;
      due[lastCall] = UnityEngine.Time.time + latency;
      if (ioFailures.Contains(typeof(T)))
      {
        failed.Add(lastCall);
        completed[lastCall] = default(T);
      }
      else
        completed[lastCall] = work();
      return new SteamAPICall_t { m_SteamAPICall = lastCall };
    }

    internal static void Post<T>(T param)
    {
      events.Add(() =>
      {
        foreach (KeyValuePair<Type, Delegate> listener in listeners.ToArray())
          if (listener.Key == typeof(T))
            ((Callback<T>.DispatchDelegate)listener.Value)(param);
      });
    }
  }
}

/// <summary>The game's Steam start-up script: Initialized says whether the Steam client runs.</summary>
public static class SteamManager
{
  public static bool Initialized { get { return Steamworks.SteamAPI.Init(); } }
}
