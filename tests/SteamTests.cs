/*
 * Checks SteamWrapper's static calls against SteamStandIn, with leaderboard "Track1" defined fresh
 * by the constructor. Each helper starts a call and runs 0.5 s of simulated time so the
 * asynchronous Steam results arrive, then returns what the callback got. The tests cover score
 * upload with its file share and attachment, each failure in that chain, top-five and per-user
 * loading, and downloading an attached entry back. They also cover a max-value stat and
 * achievements.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SteamTests : World
{
  readonly SteamStandIn.Leaderboard board;

  public SteamTests()
  {
    SteamStandIn.Reset();
    board = SteamStandIn.DefineLeaderboard("Track1");
  }

  static bool Upload(int score)
  {
    bool? result = null;
    SteamWrapper.UploadScore(new LeaderboardEntry { leaderboardId = "Track1", score = score, playerName = "Ada" }, ok => result = ok);
    Host.Run(0.5f);
    // If the callback did not come within 0.5 s, result is still null and .Value throws.
    return result.Value;
  }

  static List<LeaderboardEntry> LoadEntries(string leaderboardId, out bool ok)
  {
    List<LeaderboardEntry> entries = null;
    bool success = false;
    SteamWrapper.LoadEntries(leaderboardId, (result, list) => { success = result; entries = list; });
    Host.Run(0.5f);
    ok = success;
    return entries;
  }

  [Fact]
  public void UploadScore_WritesSharesUploadsAndAttaches()
  {
    Assert.True(Upload(900));
    Assert.True(Upload(700));

    LeaderboardEntry_t entry = board.EntryOf(SteamStandIn.localUser);
    // The later, lower score of 700 replaces 900 on the board.
    Assert.Equal(700, entry.m_nScore);
    Assert.Equal(2ul, entry.m_hUGC.m_UGCHandle);
    Assert.Contains("\"score\":700", System.Text.Encoding.UTF8.GetString(SteamStandIn.files["leaderboard.dat"]));
    // The leaderboard file holds the entry as JSON, and no SteamWrapper object is left once the
    // upload ends.
    Assert.Null(Object.FindObjectOfType<SteamWrapper>());
  }

  [Theory]
  [InlineData("share")]
  [InlineData("upload")]
  [InlineData("trusted")]
  [InlineData("board")]
  [InlineData("client")]
  public void UploadScore_ReportsEachFailure(string failure)
  {
    if (failure == "share")
      SteamStandIn.ioFailures.Add(typeof(RemoteStorageFileShareResult_t));
    if (failure == "upload")
      SteamStandIn.ioFailures.Add(typeof(LeaderboardScoreUploaded_t));
    board.trusted = failure == "trusted";
    if (failure == "board")
      board.name = "Removed";
    SteamStandIn.clientRunning = failure != "client";
    // Whichever step fails, the callback reports false and no entry reaches the board.
    Assert.False(Upload(900));
    Assert.Empty(board.entries);
    Host.Run(10f);
    // Even after 10 s, the failure leaves no SteamWrapper object behind.
    Assert.Null(Object.FindObjectOfType<SteamWrapper>());
  }

  [Fact]
  public void LoadEntries_GivesTheTopFive()
  {
    for (ulong user = 1; user <= 6; user++)
    {
      board.SetScore(new CSteamID(user), (int)user * 100);
      SteamStandIn.personaNames[user] = "Racer" + user;
    }
    bool ok;
    List<LeaderboardEntry> entries = LoadEntries("Track1", out ok);
    Assert.True(ok);
    // Scores of 100 to 600 come back highest first, cut at five, so the fifth is Racer2 with rank
    // 5 and score 200.
    Assert.Equal(new[] { "Racer6", "Racer5", "Racer4", "Racer3", "Racer2" }, entries.ConvertAll(e => e.playerName));
    Assert.Equal(5, entries[4].globalRank);
    Assert.Equal(200, entries[4].score);

    // An unknown board gives a null list and false.
    Assert.Null(LoadEntries("Track2", out ok));
    Assert.False(ok);

    // Another wrapper's stats event doesn't end the wait on a slower leaderboard call.
    SteamStandIn.latency = 0.05f;
    SteamStandIn.achievements["CG_ACH_01"] = false;
    SteamWrapper.SetAchievement("CG_ACH_01");
    Assert.Equal(5, LoadEntries("Track1", out ok).Count);
  }

  [Fact]
  public void LoadEntryForUser_GivesTheUsersRankOrNull()
  {
    List<KeyValuePair<bool, LeaderboardEntry>> results = new List<KeyValuePair<bool, LeaderboardEntry>>();
    Action load = () =>
    {
      SteamWrapper.LoadEntryForUser("Track1", (ok, entry) => results.Add(new KeyValuePair<bool, LeaderboardEntry>(ok, entry)));
      Host.Run(0.5f);
    };
    load();
    board.SetScore(new CSteamID(5), 800);
    board.SetScore(SteamStandIn.localUser, 500);
    load();
    SteamStandIn.clientRunning = false;
    load();

    Assert.True(results[0].Key);
    // With no score yet, loading still succeeds but the entry is null.
    Assert.Null(results[0].Value);
    // The local user's 500 ranks second, behind user 5's 800.
    Assert.Equal(2, results[1].Value.globalRank);
    Assert.Equal(500, results[1].Value.score);
    // With the Steam client not running, loading fails with a null entry.
    Assert.False(results[2].Key);
    Assert.Null(results[2].Value);
  }

  [Fact]
  public void DownloadUGC_ParsesTheUploadedEntryBack()
  {
    Upload(640);
    board.SetScore(new CSteamID(5), 100);
    bool ok;
    List<LeaderboardEntry> listed = LoadEntries("Track1", out ok);
    List<LeaderboardEntry> downloaded = new List<LeaderboardEntry>();
    Action<LeaderboardEntry> download = listedEntry =>
    {
      // A failed download is recorded as null, so each of the three calls adds exactly one
      // element.
      SteamWrapper.DownloadUGC(listedEntry, (result, entry) => downloaded.Add(result ? entry : null));
      Host.Run(0.5f);
    };
    download(listed[0]);
    download(listed[1]);
    SteamStandIn.ioFailures.Add(typeof(RemoteStorageDownloadUGCResult_t));
    download(listed[0]);

    Assert.Equal("Track1", downloaded[0].leaderboardId);
    Assert.Equal(640, downloaded[0].score);
    Assert.Equal("Ada", downloaded[0].playerName);
    // User 5's score was set without an attached file, so it cannot be downloaded. A forced IO
    // failure also gives null for Ada's entry.
    Assert.Equal(new LeaderboardEntry[] { null, null }, downloaded.GetRange(1, 2));
  }

  [Fact]
  public void UpdateMaxStat_KeepsTheLargerValue()
  {
    SteamStandIn.stats["MAX_SPEED_RECORD"] = 3;
    SteamWrapper.UpdateMaxStat("MAX_SPEED_RECORD", "CG_ACH_01", 5, 10);
    Host.Run(0.2f);
    SteamWrapper.UpdateMaxStat("MAX_SPEED_RECORD", "CG_ACH_01", 2, 10);
    Host.Run(0.2f);

    Assert.Equal(5, SteamStandIn.storedStats["MAX_SPEED_RECORD"]);
    // Starting from 3, 5 is stored and shown as progress. The later 2 is smaller, so it neither
    // changes the stat nor shows progress.
    Assert.Equal(new[] { "CG_ACH_01 5/10" }, SteamStandIn.progressIndicated);
  }

  [Fact]
  public void Achievements_SetStoreAndClear()
  {
    SteamStandIn.achievements["CG_ACH_01"] = false;
    SteamStandIn.achievements["CG_ACH_02"] = false;
    SteamStandIn.stats["EVENTS_WON"] = 4;
    SteamWrapper.SetAchievement("CG_ACH_01");
    Host.Run(0.2f);
    // Setting an achievement also stores it.
    Assert.True(SteamStandIn.storedAchievements["CG_ACH_01"]);

    List<bool> reported = new List<bool>();
    SteamWrapper.SetAchievement("CG_ACH_02", reported.Add);
    SteamWrapper.SetAchievement("CG_ACH_99", reported.Add);
    // The callback runs before any time passes: true for a known achievement and false for an
    // unknown one.
    Assert.Equal(new[] { true, false }, reported);
    Assert.True(SteamStandIn.achievements["CG_ACH_02"]);

    SteamWrapper.ClearAchievements();
    Host.Run(0.2f);
    Assert.False(SteamStandIn.storedAchievements["CG_ACH_01"] || SteamStandIn.achievements["CG_ACH_02"]);
    // Clearing resets both stored and current achievements and sets the stat back to 0.
    Assert.Equal(0, SteamStandIn.storedStats["EVENTS_WON"]);
  }
}
