using System;
using Steamworks;
using UnityEngine;

/// <summary>
/// One score on a Steam leaderboard. Its JSON is the file shared with the score, which DownloadUGC
/// parses back.
/// </summary>
[Serializable]
public class LeaderboardEntry
{
	public string leaderboardId;
	public int score;
	public CSteamID steamIDUser;
	public string playerName;
	public int globalRank;
	public UGCHandle_t hUGC;

	public override string ToString()
	{
		return JsonUtility.ToJson(this);
	}
}
