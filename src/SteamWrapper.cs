/*
 * Runs Steam leaderboard, remote-storage and stats/achievement operations as one-shot jobs, each
 * on its own new GameObject carrying a SteamWrapper. A static entry point creates the object. Its
 * OnEnable initializes Steam, registers call-result and callback handlers and starts Process, and
 * the entry point then enqueues a job coroutine for Process to run. Each job chains steps that set
 * steamState to an in-progress value, issue an asynchronous Steam call and wait until a handler,
 * pumped by RunCallbacks in Update, moves steamState to a success or error value. A finished job
 * destroys its object, and Update destroys it anyway after TIME_TO_LIVE seconds. Results reach
 * callers only through the onComplete delegates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;
using Steamworks;

/// <summary>
/// One instance serves one job: steps hand Steam handles to each other through the fields below,
/// which is why every static entry point creates a fresh object instead of reusing one.
/// </summary>
public class SteamWrapper : MonoBehaviour {

	/// <summary>
	/// Remote-storage file name used by both FileWrite and FileShare, so every upload overwrites
	/// the same file before sharing it.
	/// </summary>
	private const string FILE_NAME = "leaderboard.dat";

	/// <summary>
	/// SteamUserStats looks stats and achievements up by name, so each of these strings must match
	/// one defined for the app.
	/// </summary>
	public const string MAX_EVENTS_CLASS = "MAX_EVENTS_CLASS";
	public const string MAX_ITALIAN_CARS = "MAX_ITALIAN_CARS";
	public const string TIME_TRIAL_EVENTS_WON = "TIME_TRIAL_EVENTS_WON";
	public const string SINGLE_RACE_EVENTS_WON = "SINGLE_RACE_EVENTS_WON";
	public const string EVENTS_WON = "EVENTS_WON";
	public const string MAX_SPEED_RECORD = "MAX_SPEED_RECORD";
	public const string MAX_CARS_COLLECTED = "MAX_CARS_COLLECTED";
	public const string CG_ACH_01 = "CG_ACH_01";
	public const string CG_ACH_02 = "CG_ACH_02";
	public const string CG_ACH_03 = "CG_ACH_03";
	public const string CG_ACH_04 = "CG_ACH_04";
	public const string CG_ACH_05 = "CG_ACH_05";
	public const string CG_ACH_06 = "CG_ACH_06";
	public const string CG_ACH_07 = "CG_ACH_07";
	public const string CG_ACH_08 = "CG_ACH_08";
	public const string CG_ACH_09 = "CG_ACH_09";
	public const string CG_ACH_10 = "CG_ACH_10";
	public const string CG_ACH_11 = "CG_ACH_11";
	public const string CG_ACH_12 = "CG_ACH_12";
	public const string CG_ACH_13 = "CG_ACH_13";
	public const string CG_ACH_14 = "CG_ACH_14";
	public const string CG_ACH_15 = "CG_ACH_15";
	public const string CG_ACH_16 = "CG_ACH_16";
    public const string CG_ACH_17 = "CG_ACH_17";
    public const string CG_ACH_18 = "CG_ACH_18";
    public const string CG_ACH_19 = "CG_ACH_19";
    public const string CG_ACH_20 = "CG_ACH_20";

	/// <summary>
	/// Phases of the current step, grouped as in-progress, success and error triples. A wait loop
	/// only watches for its in-progress value to change, so any other value ends the wait, and the
	/// callers then test for the error value alone.
	/// </summary>
	public enum SteamState
	{
		NONE = 0,

		LOADING_LEADERBOARD = 1,
		LOADING_LEADERBOARD_SUCCESS = 2,
		LOADING_LEADERBOARD_ERROR = 3,

		UPLOADING_SCORE = 4,
		UPLOADING_SCORE_SUCCESS = 5,
		UPLOADING_SCORE_ERROR = 6,

		ATTACHING_LEADERBOARD_UGC = 7,
		ATTACHING_LEADERBOARD_UGC_SUCCESS = 8,
		ATTACHING_LEADERBOARD_UGC_ERROR = 9,

		WRITING_FILE = 10,
		WRITING_FILE_SUCCESS = 11,
		WRITING_FILE_ERROR = 12,

		SHARING_FILE = 13,
		SHARING_FILE_SUCCESS = 14,
		SHARING_FILE_ERROR = 15,

		DOWNLOADING_UGC_RESULT = 16,
		DOWNLOADING_UGC_RESULT_SUCCESS = 17,
		DOWNLOADING_UGC_RESULT_ERROR = 18,

		READING_UGC_RESULT = 19,
		READING_UGC_RESULT_SUCCESS = 20,
		READING_UGC_RESULT_ERROR = 21,

		DOWNLOAD_LEADERBOARD_ENTRIES = 22,
		DOWNLOAD_LEADERBOARD_ENTRIES_SUCCESS = 23,
		DOWNLOAD_LEADERBOARD_ENTRIES_ERROR = 24,

		RECEIVING_STATS = 25,
        RECEIVING_STATS_SUCCESS = 26,
        RECEIVING_STATS_ERROR = 27,

        STORING_STATS = 28,
        STORING_STATS_SUCCESS = 29,
        STORING_STATS_ERROR = 30,
    }

	/// <summary>
	/// Global callbacks for stats requests, held in fields so the registrations stay referenced
	/// while the component lives.
	/// </summary>
	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;

	/// <summary>
	/// Each CallResult invokes its handler only for the API call handle most recently passed to its
	/// Set on this instance.
	/// </summary>
	private CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
	private CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
	private CallResult<LeaderboardScoreUploaded_t> LeaderboardScoreUploaded;
	private CallResult<LeaderboardUGCSet_t> LeaderboardUGCSet;
	private CallResult<RemoteStorageFileShareResult_t> RemoteStorageFileShareResult;
	private CallResult<RemoteStorageDownloadUGCResult_t> RemoteStorageDownloadUGCResult;


	/// <summary>
	/// Jobs waiting to run; Process takes them in queue order and runs one at a time.
	/// </summary>
	private Queue<IEnumerator> actions = new Queue<IEnumerator>();

	/// <summary>
	/// Handle stored by OnLeaderboardFindResult and used by the download, upload and attach steps
	/// that follow it.
	/// </summary>
	private SteamLeaderboard_t m_SteamLeaderboard;
	/// <summary>
	/// Filled by OnLeaderboardScoresDownloaded: the entries handle is read through
	/// GetDownloadedLeaderboardEntry, and the callback copy supplies m_cEntryCount.
	/// </summary>
	private SteamLeaderboardEntries_t m_SteamLeaderboardEntries;
	private LeaderboardScoresDownloaded_t m_LeaderboardScoresDownloaded;
	/// <summary>
	/// UGC handle passed between steps: set by a successful file share for the attach step, taken
	/// from the entry when downloading, and overwritten per entry while loading entries.
	/// </summary>
	private UGCHandle_t m_UGCHandle;

	/// <summary>
	/// False when SteamAPI.Init failed; the leaderboard and UGC jobs then fail at once, and Update
	/// stops pumping callbacks.
	/// </summary>
	private bool isInitialized;

	/// <summary>
	/// Written by each step before its call and by the handlers afterwards; the wait loops poll it
	/// every frame.
	/// </summary>
	public SteamState steamState;

	/// <summary>
	/// Seconds before Update destroys the object, finished or not. A job cut off this way never
	/// calls its onComplete, because destroying the object stops its coroutines.
	/// </summary>
	public float TIME_TO_LIVE = 10;
	/// <summary>
	/// Accumulated seconds since this component began updating.
	/// </summary>
	private float timeToLive;

	private void OnEnable()
	{
		// Init runs once per wrapper created, and its result gates the leaderboard and UGC jobs.
		isInitialized = SteamAPI.Init();
		LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
		LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
		LeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
		LeaderboardUGCSet = CallResult<LeaderboardUGCSet_t>.Create(OnLeaderboardUGCSet);
		RemoteStorageFileShareResult = CallResult<RemoteStorageFileShareResult_t>.Create(OnRemoteStorageFileShareResult);
		RemoteStorageDownloadUGCResult = CallResult<RemoteStorageDownloadUGCResult_t>.Create(OnRemoteStorageDownloadUGCResult);
		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		// Keeps the job running across scene loads until it finishes or times out.
		DontDestroyOnLoad(gameObject);
		// Process runs synchronously up to its first yield here, before the entry point has
		// enqueued anything, so the job starts on a later frame.
		StartCoroutine(Process());
	}

	/// <summary>
	/// Every wait loop below spins until a handler changes steamState, and those handlers only fire
	/// from RunCallbacks here. If Init failed, nothing is pumped, and the object still times out.
	/// </summary>
	private void Update()
	{
		// Uses scaled delta time, so changing Time.timeScale also changes how fast the object
		// expires.
		timeToLive += Time.deltaTime;

		if(timeToLive >= TIME_TO_LIVE)
		{
			// Destroy takes effect at the end of the frame, so the callback pump below still runs
			// this frame.
			Destroy(gameObject);
		}

		if (!isInitialized)
		{
			return;
		}

        SteamAPI.RunCallbacks();


    }

    /// <summary>
    /// Uploads the entry's score and attaches the entry's text as a shared file; onComplete gets
    /// true only after all five steps succeed.
    /// </summary>
    public static void UploadScore(LeaderboardEntry entry, Action<bool> onComplete)
	{
		SteamWrapper wrapper = new GameObject("SteamWrapper_UploadScore_" + entry.leaderboardId).AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.UploadScoreCR(entry, onComplete));
	}

	/// <summary>
	/// Loads at most the top five global entries of the named leaderboard.
	/// </summary>
	public static void LoadEntries(string leaderboardId, Action<bool, List<LeaderboardEntry>> onComplete)
	{
		SteamWrapper wrapper = new GameObject("SteamWrapper_LoadEntries_" + leaderboardId).AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.DownloadEntriesCR(leaderboardId, onComplete));
	}

	/// <summary>
	/// Loads the local Steam user's own entry on the named leaderboard.
	/// </summary>
	public static void LoadEntryForUser(string leaderboardId, Action<bool, LeaderboardEntry> onComplete)
	{
		SteamWrapper wrapper = new GameObject("SteamWrapper_LoadEntryForUser_" + leaderboardId).AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.LoadEntryForUserCR(leaderboardId, onComplete));
	}

	/// <summary>
	/// Fetches and parses the file attached to an entry, using the entry.hUGC that
	/// DownloadEntriesCR fills in.
	/// </summary>
	public static void DownloadUGC(LeaderboardEntry entry, Action<bool, LeaderboardEntry> onComplete)
	{
		SteamWrapper wrapper = new GameObject("SteamWrapper_DownloadUGC_" + entry.steamIDUser).AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.DownloadUGCCR(entry, onComplete));
	}

	/// <summary>
	/// Raises a stored stat to statValue only when that is higher, and shows achievement progress
	/// when it rose.
	/// </summary>
	public static void UpdateMaxStat(string statName, string achName, int statValue, int maxStatValue)
	{
		SteamWrapper wrapper = new GameObject("SteamWrapper_UpdateMaxStat_" + statName).AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.UpdateMaxStatCR(statName, achName, statValue, maxStatValue));
	}

	public static void SetAchievement(string achName)
	{
		SteamWrapper wrapper = new GameObject("SteamWrapper_SetAchievement_" + achName).AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.SetAchievementCR(achName));
	}

	/// <summary>
	/// Resets all of the user's stats, and with the argument below also the achievements.
	/// </summary>
	public static void ClearAchievements()
	{
		SteamWrapper wrapper = new GameObject("Clear Achievements").AddComponent<SteamWrapper>();
		wrapper.EnqueueAction(wrapper.ClearAchievementsCR());
	}

	private IEnumerator ClearAchievementsCR()
	{
		// No isInitialized check, no wait for a result and no Destroy here, so the object stays
		// until the TIME_TO_LIVE timeout removes it.
		SteamUserStats.ResetAllStats(true);
		yield return null;
	}


	/// <summary>
	/// Without an isInitialized check, a failed Init leaves the stats wait unpumped, so it only
	/// ends when the timeout destroys the object.
	/// </summary>
	private IEnumerator SetAchievementCR(string achName)
	{

		// Current stats have to be received before SetAchievement can succeed; this wait ends on
		// any stats-received callback.
		yield return StartCoroutine(RequestCurrentStats());

		// SetAchievement changes only local state and StoreStats sends it; when setting fails,
		// nothing is stored.
		if (SteamUserStats.SetAchievement(achName))
		{
			yield return StartCoroutine(StoreStats());
		}

		Destroy(gameObject);
	}

	private IEnumerator UpdateMaxStatCR(string statName, string achName, int statValue, int maxStatValue)
	{
		yield return StartCoroutine(RequestCurrentStats());

		int stat;

		// GetStat fails when the name isn't a stat of the app or stats weren't received; then
		// nothing is changed.
		bool isGettingStat = SteamUserStats.GetStat(statName, out stat);

		if (isGettingStat)
		{
			// Example: stored 3 and statValue 5 give 5, which is stored and shown as progress 5 of
			// maxStatValue; statValue 2 rewrites 3 and shows nothing.
			int max = Mathf.Max(statValue, stat);

			SteamUserStats.SetStat(statName, max);

			yield return StartCoroutine(StoreStats());

			if (statValue > stat)
			{
				// Runs after the store has completed; max equals statValue on this branch.
				SteamUserStats.IndicateAchievementProgress(achName, (uint)max, (uint)maxStatValue);
			}
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// Synchronous form: sets the achievement in local state and reports the result, without
	/// requesting or storing stats.
	/// </summary>
	public static void SetAchievement(string achName, Action<bool> onComplete)
	{
		onComplete(SteamUserStats.SetAchievement(achName));
	}

	private IEnumerator UploadScoreCR(LeaderboardEntry entry, Action<bool> onComplete)
	{
		// Without Steam no callbacks are pumped, so the job fails right away instead of waiting.
		if (!isInitialized)
		{
			onComplete(false);
			Destroy(gameObject);
			yield break;
		}

		// FindLeaderboard
		yield return StartCoroutine(FindLeaderboard(entry.leaderboardId));

		// Each check tests only for the error value: any state change ends a wait, and anything
		// but the error lets the chain go on.
		if (steamState == SteamState.LOADING_LEADERBOARD_ERROR)
		{
			onComplete(false);
			yield break;
		}

		// FileWrite
		FileWrite(entry);

		// FileWrite is synchronous and has already set its final state when it returns.
		if (steamState == SteamState.WRITING_FILE_ERROR)
		{
			onComplete(false);
			Destroy(gameObject);
			yield break;
		}

		// FileShare
		yield return StartCoroutine(FileShare());

		// A successful share has left the shared file's handle in m_UGCHandle for the attach step.
		if (steamState == SteamState.SHARING_FILE_ERROR)
		{
			onComplete(false);
			Destroy(gameObject);
			yield break;
		}

		// UpdateScore
		yield return StartCoroutine(UploadScore(entry.score));

		// The upload used ForceUpdate, so the stored score is replaced even when the new one is
		// lower.
		if (steamState == SteamState.UPLOADING_SCORE_ERROR)
		{
			onComplete(false);
			Destroy(gameObject);
			yield break;
		}

		// AttachLeaderboardUGC
		yield return StartCoroutine(AttachLeaderboardUGC());

		// Attaching links the shared file to the user's entry, which is how DownloadEntriesCR
		// later finds an hUGC for it.
		if (steamState == SteamState.ATTACHING_LEADERBOARD_UGC_ERROR)
		{
			onComplete(false);
			Destroy(gameObject);
			yield break;
		}

		onComplete(true);
		Destroy(gameObject);
	}

	private IEnumerator LoadEntryForUserCR(string leaderboardId, Action<bool, LeaderboardEntry> onComplete)
	{
		if (!isInitialized)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		// FindLeaderboard
		yield return StartCoroutine(FindLeaderboard(leaderboardId));

		if (steamState == SteamState.LOADING_LEADERBOARD_ERROR)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		yield return StartCoroutine(DownloadLeaderboardForUser());

		if (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_ERROR)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		LeaderboardEntry_t entry;

		// The request named only the local user, so index 0 is the only possible entry; no detail
		// ints are read.
		bool isGetting = SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, 0, out entry, null, 0);

		print("GetDownloadedLeaderboardEntry(" + m_SteamLeaderboardEntries + ", 0, out LeaderboardEntry, null, 0) - " + isGetting + " -- " + entry.m_steamIDUser + " -- " + entry.m_nGlobalRank + " -- " + entry.m_nScore + " -- " + entry.m_cDetails + " -- " + entry.m_hUGC);

		// A failed read, as when the download held no entry, is still reported as success, with a
		// null entry.
		if (!isGetting)
		{
			onComplete(true, null);			
			Destroy(gameObject);
			yield break;
		}

		// Only ID, rank and score are copied here; playerName and hUGC are not set.
		LeaderboardEntry le = new LeaderboardEntry();
		le.steamIDUser = entry.m_steamIDUser;
		le.globalRank = entry.m_nGlobalRank;
		le.score = entry.m_nScore;

		onComplete(true, le);

		Destroy(gameObject);
	}

	private IEnumerator DownloadEntriesCR(string leaderboardId, Action<bool, List<LeaderboardEntry>> onComplete)
	{
		if (!isInitialized)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		// FindLeaderboard
		yield return StartCoroutine(FindLeaderboard(leaderboardId));

		if (steamState == SteamState.LOADING_LEADERBOARD_ERROR)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		yield return StartCoroutine(DownloadLeaderboardEntries());

		if (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_ERROR)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		List<LeaderboardEntry> leaderboardEntries = new List<LeaderboardEntry>();

		// m_cEntryCount comes from the download callback and can be below five on a short board.
		for (int i = 0; i < m_LeaderboardScoresDownloaded.m_cEntryCount; i++)
		{
			LeaderboardEntry_t entry;

			bool isGetting = SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, i, out entry, null, 0);

			print("GetDownloadedLeaderboardEntry(" + m_SteamLeaderboardEntries + ", 0, out LeaderboardEntry, null, 0) - " + isGetting + " -- " + entry.m_steamIDUser + " -- " + entry.m_nGlobalRank + " -- " + entry.m_nScore + " -- " + entry.m_cDetails + " -- " + entry.m_hUGC);

			// Unreadable entries are dropped, so the list may hold fewer than m_cEntryCount items,
			// or none.
			if (!isGetting)
			{				
				continue;
			}

			LeaderboardEntry le = new LeaderboardEntry();
			le.steamIDUser = entry.m_steamIDUser;
			le.playerName = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
			le.globalRank = entry.m_nGlobalRank;
			le.score = entry.m_nScore;
			le.hUGC = entry.m_hUGC;

			// Update current
			m_UGCHandle = entry.m_hUGC;
			// After the loop m_UGCHandle holds the last added entry's handle; this job does not
			// use it again.
			leaderboardEntries.Add(le);
		}

		onComplete(true, leaderboardEntries);		
		Destroy(gameObject);
	}

	private IEnumerator DownloadUGCCR(LeaderboardEntry entry, Action<bool, LeaderboardEntry> onComplete)
	{
		if(!isInitialized)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		// Both UGCDownload and UGCRead read the handle from this field.
		m_UGCHandle = entry.hUGC;

		yield return StartCoroutine(UGCDownload());

		if(steamState == SteamState.DOWNLOADING_UGC_RESULT_ERROR)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

		// UGCRead is synchronous and sets READING_UGC_RESULT_ERROR itself when the handle is zero.
		string json = UGCRead();

		if(steamState == SteamState.READING_UGC_RESULT_ERROR)
		{
			onComplete(false, null);
			Destroy(gameObject);
			yield break;
		}

	    // The downloaded file is the entry text written by FileWrite, parsed back as JSON.
	    LeaderboardEntry le = JsonUtility.FromJson<LeaderboardEntry>(json);

		onComplete(true, le);
		Destroy(gameObject);
	}

	/// <summary>
	/// The wait ends as soon as OnUserStatsReceived fires, whatever result the callback carries.
	/// </summary>
	private IEnumerator RequestCurrentStats()
	{
		steamState = SteamState.RECEIVING_STATS;
		SteamUserStats.RequestCurrentStats();

		while(steamState == SteamState.RECEIVING_STATS)
		{
			yield return null;
		}
	}

	/// <summary>
	/// The wait ends as soon as OnUserStatsStored fires, whatever result the callback carries.
	/// </summary>
	private IEnumerator StoreStats()
	{
		steamState = SteamState.STORING_STATS;
		SteamUserStats.StoreStats();

		while(steamState == SteamState.STORING_STATS)
		{
			yield return null;
		}
	}



	/// <summary>
	/// Looks the leaderboard up by name; on success the handler keeps its handle in
	/// m_SteamLeaderboard.
	/// </summary>
	private IEnumerator FindLeaderboard(string leaderboardId)
	{
		steamState = SteamState.LOADING_LEADERBOARD;
		SteamAPICall_t handle = SteamUserStats.FindLeaderboard(leaderboardId);
		LeaderboardFindResult.Set(handle);
		print("FindLeaderboard(" + leaderboardId + ") - " + handle);


		while(steamState == SteamState.LOADING_LEADERBOARD)
		{
			yield return null;
		}
	}

	private IEnumerator DownloadLeaderboardForUser()
	{
		steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES;

		// An array holding only the local user, so at most one entry comes back.
		CSteamID[] Users = { SteamUser.GetSteamID() };

		SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SteamLeaderboard, Users, Users.Length);
		LeaderboardScoresDownloaded.Set(handle);
		print("DownloadLeaderboardEntriesForUsers(" + m_SteamLeaderboard + ", " + Users + ", " + Users.Length + ") - " + handle);

		while (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES)
		{
			yield return null;
		}
	}

	private IEnumerator DownloadLeaderboardEntries()
	{
		steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES;
		// Requests global ranks 1 through 5 inclusive.
		SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 5);
		LeaderboardScoresDownloaded.Set(handle);
		print("DownloadLeaderboardEntries(" + m_SteamLeaderboard + ", ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 5) - " + handle);

		while (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES)
		{
			yield return null;
		}
	}

	private IEnumerator UploadScore(int score)
	{
		steamState = SteamState.UPLOADING_SCORE;
		// Sends the score with no detail ints.
		SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, null, 0);
		LeaderboardScoreUploaded.Set(handle);
		print("UploadLeaderboardScore(" + m_SteamLeaderboard + ", ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, " + score + ", null, 0) - " + handle);

		while (steamState == SteamState.UPLOADING_SCORE)
		{
			yield return null;
		}
	}

	private IEnumerator AttachLeaderboardUGC()
	{
		steamState = SteamState.ATTACHING_LEADERBOARD_UGC;
		SteamAPICall_t handle = SteamUserStats.AttachLeaderboardUGC(m_SteamLeaderboard, m_UGCHandle);
		LeaderboardUGCSet.Set(handle);
		print("SteamUserStats.AttachLeaderboardUGC(" + m_SteamLeaderboard + ", " + UGCHandle_t.Invalid + ") - " + handle);

		while (steamState == SteamState.ATTACHING_LEADERBOARD_UGC)
		{
			yield return null;
		}
	}

	private IEnumerator UGCDownload()
	{
		steamState = SteamState.DOWNLOADING_UGC_RESULT;
		// Priority 0 is passed; completion arrives through RemoteStorageDownloadUGCResult.
		SteamAPICall_t handle = SteamRemoteStorage.UGCDownload(m_UGCHandle, 0);
		RemoteStorageDownloadUGCResult.Set(handle);
		print("UGCDownload(" + m_UGCHandle + ", 0) - " + handle);

		while (steamState == SteamState.DOWNLOADING_UGC_RESULT)
		{
			yield return null;
		}
	}

	private string UGCRead()
	{
		steamState = SteamState.READING_UGC_RESULT;

		int fileSizeInBytes = 0;
		AppId_t AppID;
		string Name;
		CSteamID SteamIDOwner;

		// A zero handle cannot be read, so the step ends as an error and returns an empty string.
		if(m_UGCHandle != (UGCHandle_t)0ul)
		{
			bool isRead = SteamRemoteStorage.GetUGCDetails(m_UGCHandle,
			 	out AppID, out Name, out fileSizeInBytes, out SteamIDOwner);

			print("GetUGCDetails(m_UGCHandle, out AppID, Name, out FileSizeInBytes, out SteamIDOwner) : " + isRead + " -- " + AppID + " -- " + Name + " -- " + fileSizeInBytes + " -- " + SteamIDOwner);
		}
		else
		{
			print("GetUGCDetails(m_UGCHandle, out AppID, Name, out FileSizeInBytes, out SteamIDOwner) : " );
			steamState = SteamState.READING_UGC_RESULT_ERROR;
			return string.Empty;
		}


		// The buffer is sized from GetUGCDetails; the read starts at offset 0 and its Close action
		// closes the UGC file afterwards.
		byte[] Data = new byte[fileSizeInBytes];
		int ret = SteamRemoteStorage.UGCRead(m_UGCHandle, Data, fileSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close);

		// Only the ret bytes actually read are decoded. On success steamState stays
		// READING_UGC_RESULT, since the caller tests only for the error value.
		string sJSON = Encoding.UTF8.GetString(Data, 0, ret);
		print("UGCRead(" + m_UGCHandle + ", Data, m_FileSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close) - " + ret + " -- " + sJSON);

		return sJSON;
	}

	private void FileWrite(LeaderboardEntry entry)
	{
		steamState = SteamState.WRITING_FILE;
		string s = entry.ToString();
		// Sized by GetByteCount, so the array holds exactly the UTF-8 form of s with no spare
		// bytes.
		var Data = new byte[Encoding.UTF8.GetByteCount(s)];
		Encoding.UTF8.GetBytes(s, 0, s.Length, Data, 0);
		// FileWrite replaces any earlier content of the file.
		bool isWriting = SteamRemoteStorage.FileWrite(FILE_NAME, Data, Data.Length);
		print("FileWrite(" + FILE_NAME + ", Data, " + Data.Length + ") - " + isWriting);

		if(isWriting)
		{
			steamState = SteamState.WRITING_FILE_SUCCESS;
		}
		else
		{
			steamState = SteamState.WRITING_FILE_ERROR;
		}
	}

	private IEnumerator FileShare()
	{
		steamState = SteamState.SHARING_FILE;
		// Sharing makes the written file downloadable by others; the callback supplies its UGC
		// handle.
		SteamAPICall_t handle = SteamRemoteStorage.FileShare(FILE_NAME);
		RemoteStorageFileShareResult.Set(handle);
		print("FileShare(" + FILE_NAME + ") - " + handle);

		while (steamState == SteamState.SHARING_FILE)
		{
			yield return null;
		}
	}

	void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + LeaderboardFindResult_t.k_iCallback + " - LeaderboardFindResult] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_bLeaderboardFound);
		// m_bLeaderboardFound is a byte flag, so any nonzero value means found, and only then is
		// the handle kept.
		if(pCallback.m_bLeaderboardFound != 0)
		{
			steamState = SteamState.LOADING_LEADERBOARD_SUCCESS;
			m_SteamLeaderboard = pCallback.m_hSteamLeaderboard;
		}
		else
		{
			steamState = SteamState.LOADING_LEADERBOARD_ERROR;
		}
	}

	void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + LeaderboardScoresDownloaded_t.k_iCallback + " - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);

		// Both values are stored before the failure check, so they are overwritten even when the
		// download fails.
		m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
		m_LeaderboardScoresDownloaded = pCallback;

		if(bIOFailure)
		{
			steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_ERROR;
		}
		else
		{
			steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_SUCCESS;
		}
	}

	void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);

		// The server may refuse the score though the call itself completed.
		if(bIOFailure || pCallback.m_bSuccess == 0)
		{
			steamState = SteamState.UPLOADING_SCORE_ERROR;
		}
		else
		{
			steamState = SteamState.UPLOADING_SCORE_SUCCESS;
		}
	}

	void OnLeaderboardUGCSet(LeaderboardUGCSet_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + LeaderboardUGCSet_t.k_iCallback + " - LeaderboardUGCSet] - " + pCallback.m_eResult + " -- " + pCallback.m_hSteamLeaderboard);

		// Only bIOFailure decides the outcome; m_eResult is only logged.
		if (bIOFailure)
		{
			steamState = SteamState.ATTACHING_LEADERBOARD_UGC_ERROR;
		}
		else
		{
			steamState = SteamState.ATTACHING_LEADERBOARD_UGC_SUCCESS;
		}
	}

	void OnRemoteStorageFileShareResult(RemoteStorageFileShareResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + RemoteStorageFileShareResult_t.k_iCallback + " - RemoteStorageFileShareResult] - " + pCallback.m_eResult + " -- " + pCallback.m_hFile);

		// The result code is checked first and the I/O flag then overrides it, so a share counts
		// only with OK and no I/O failure.
		if (pCallback.m_eResult == EResult.k_EResultOK)
		{
			steamState = SteamState.SHARING_FILE_SUCCESS;
			m_UGCHandle = pCallback.m_hFile;
		}
		else
		{
			steamState = SteamState.SHARING_FILE_ERROR;
		}

		if(bIOFailure)
		{
			steamState = SteamState.SHARING_FILE_ERROR;
		}
	}

	void OnRemoteStorageDownloadUGCResult(RemoteStorageDownloadUGCResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + RemoteStorageDownloadUGCResult_t.k_iCallback + " - RemoteStorageDownloadUGCResult] - " + pCallback.m_eResult + " -- " + pCallback.m_hFile + " -- " + pCallback.m_nAppID + " -- " + pCallback.m_nSizeInBytes + " -- " + pCallback.m_pchFileName+ " -- " + pCallback.m_ulSteamIDOwner);

		// Only bIOFailure decides the outcome; m_eResult is only logged.
		if(bIOFailure)
		{
			steamState = SteamState.DOWNLOADING_UGC_RESULT_ERROR;
		}
		else
		{
			steamState = SteamState.DOWNLOADING_UGC_RESULT_SUCCESS;
		}
	}

	// Both are global Callbacks that reach every live wrapper, so only a wrapper waiting for stats
	// takes them; another wrapper's wait on a leaderboard or file call goes on.
	private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
		if (steamState == SteamState.RECEIVING_STATS)
		{
			steamState = SteamState.RECEIVING_STATS_SUCCESS;
		}
	}

	private void OnUserStatsStored(UserStatsStored_t pCallback)
	{
		if (steamState == SteamState.STORING_STATS)
		{
			steamState = SteamState.STORING_STATS_SUCCESS;
		}
	}

	/// <summary>
	/// Adds a job for Process; the static entry points call it right after AddComponent has run
	/// OnEnable.
	/// </summary>
	private void EnqueueAction(IEnumerator aAction)
	{
		actions.Enqueue(aAction);
	}

	/// <summary>
	/// Runs queued jobs one after another, each to completion, checking once per frame; the loop
	/// ends only when the object is destroyed.
	/// </summary>
	IEnumerator Process()
	{
		while (true)
		{
			if (actions.Count > 0)
				yield return StartCoroutine(actions.Dequeue());
			else
				yield return null;
		}
	}
}
