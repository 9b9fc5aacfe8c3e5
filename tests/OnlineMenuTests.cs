/*
 * Drives the online menu against PhotonServer and SteamStandIn. The constructor resets Steam state
 * and builds the game. It then adds an open room for event 1 holding Kim and Lou and a closed room
 * for event 2 holding Max, and builds the menu, so each test starts before the connection
 * completes. Tests run simulated time with Host, click event entries through onClick, and read the
 * menu's texts, panels and the selected object. Between them they cover connecting, picking an
 * event, the lobby list, the countdown, starting a race, cancelling and connection errors.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class OnlineMenuTests : World
{
  OnlineMenuController menu;
  readonly Room racing;

  public OnlineMenuTests()
  {
    SteamStandIn.Reset();
    BuildGame();
    PhotonServer.AddRoom(1, true, Racer("Kim", 1), Racer("Lou", 2));
    racing = PhotonServer.AddRoom(2, false, Racer("Max", 1));
    menu = BuildOnlineMenu();
  }

  /// <summary>
  /// Entries are looked up by position, id minus one, so event 1 is the first child entry.
  /// </summary>
  OnlineEventUI Event(int id) { return menu.panelContent.GetComponentsInChildren<OnlineEventUI>()[id - 1]; }
  static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }
  static PlayerData Player { get { return UnitySingleton<PlayerDataManager>.instance.playerData; } }

  /// <summary>
  /// The first 0.1 s lets the connection and event list finish before the click, and the second
  /// lets the join or create complete.
  /// </summary>
  void Pick(int eventId)
  {
    Host.Run(0.1f);
    Event(eventId).onClick.Invoke();
    Host.Run(0.1f);
  }

  [Fact]
  public void Connect_ListsEachEventsOpenRoomAndThePlayers()
  {
    Host.RunFrame(0.02f);
    // One frame after building, the menu shows the connecting message and hides the mini avatar.
    Assert.Equal("Connecting...", menu.textOnlineMessage.text);
    Assert.False(MiniAvatar.instance.gameObject.activeSelf);
    Host.Run(0.1f);
    Assert.False(menu.panelOnlineMessage.activeSelf);
    Assert.True(MiniAvatar.instance.gameObject.activeSelf);
    Assert.Equal("2 racers waiting", Event(1).textRoomCount.text);
    Assert.False(Event(1).textStartEvent.gameObject.activeSelf);
    // Event 1 shows the two waiting racers. Event 2's only room is closed, so no count is shown
    // for it.
    Assert.False(Event(2).textRoomCount.gameObject.activeSelf);
    // The online count is Kim, Lou, Max and the local player, which makes four. Max in the closed
    // room is the one racing.
    Assert.Equal("4 Players Online", menu.textPlayersOnline.text);
    Assert.Equal("1 Players Racing", menu.textPlayersRacing.text);
    Assert.True(menu.textSlash.activeSelf);
    // Once the list is shown, the first event is selected.
    Assert.Same(Event(1).gameObject, Selected);

    PhotonServer.AddRoom(3, true, Racer("Pia", 2));
    Host.Run(0.1f);
    // A room added while connected appears within 0.1 s.
    Assert.Equal("1 racers waiting", Event(3).textRoomCount.text);

    // Back in the menu while connected, the list shows at once; with nobody racing there is no slash.
    racing.open = true;
    SceneManager.LoadScene("OnlineMenu");
    Host.RunFrame(0.02f);
    menu = BuildOnlineMenu();
    Host.RunFrame(0.02f);
    Assert.False(menu.panelOnlineMessage.activeSelf);
    Assert.Equal("1 racers waiting", Event(2).textRoomCount.text);
    Assert.False(menu.textSlash.activeSelf || menu.textPlayersRacing.gameObject.activeSelf);
  }

  [Fact]
  public void PickEvent_ClassErrorOrJoinsTheOpenRoomWithThePlayersProperties()
  {
    SteamStandIn.personaNames[SteamStandIn.localUser.m_SteamID] = "Ada";
    Pick(3);
    // With no class SPECIAL car, event 3 shows this message instead of joining.
    Assert.Equal("You need a class SPECIAL car for this event", menu.textMessage.text);
    menu.buttonMessageOk.onClick.Invoke();
    Assert.False(menu.panelMessage.activeSelf);
    // OK hides the message and gives focus back to the event that raised it.
    Assert.Same(Event(3).gameObject, Selected);

    Player.avatarFaceId = 2;
    Event(1).onClick.Invoke();
    Assert.Equal("Looking for Open Races", menu.textOnlineMessage.text);
    // The Steam persona name becomes the Photon player name.
    Assert.Equal("Ada", PhotonNetwork.playerName);
    Assert.Equal(2, PhotonNetwork.player.customProperties["avatarFaceId"]);
    // The avatar and car choices are set as player properties before the join completes.
    Assert.Equal(1, PhotonNetwork.player.customProperties["carColorId"]);
    Host.Run(0.1f);
    // After joining the open room, it holds Kim, Lou and the local player.
    Assert.Equal(3, PhotonNetwork.room.playerCount);
    Assert.Equal(1, PhotonNetwork.room.customProperties["C0"]);
  }

  [Fact]
  public void PickEvent_SpecialCarMakesANewRoomForAClassAEvent()
  {
    Player.cars.Add(new PlayerData.CarProfile { id = 2 });
    Player.selectedCarId = 2;
    Pick(2);
    Assert.False(menu.panelMessage.activeSelf);
    Assert.Equal(2, PhotonNetwork.room.customProperties["C0"]);
    // Event 2's only room is closed, so picking it creates a new room with the local player as
    // master client.
    Assert.True(PhotonNetwork.isMasterClient);
    Host.Run(1.5f);
    // With nobody else in the room, the lobby waits and shows no race-start text.
    Assert.Equal("Waiting for players", menu.textLobbyTimer.text);
    Assert.False(menu.textRaceStarts.gameObject.activeSelf);
  }

  [Fact]
  public void Lobby_ListsTheRacersAfterTheJoinMessage()
  {
    Pick(1);
    // "Race found" shows first, and the lobby panel only appears once 1.5 s have passed.
    Assert.Equal("Race found", menu.textOnlineMessage.text);
    Host.Run(1.5f);
    Assert.True(menu.panelLobby.activeSelf);
    Assert.Equal("Sunday Cup", menu.textLobbyName.text);
    RacerLineOnlineUI[] lines = menu.panelRacers.GetComponentsInChildren<RacerLineOnlineUI>(true);
    // Racers are listed in this order, with the local player last under the name "Player".
    Assert.Equal(new[] { "Kim", "Lou", "Player" }, new[] { lines[0].textName.text, lines[1].textName.text, lines[2].textName.text });
    Assert.Equal("Prototype", lines[1].textCar.text);
    Assert.Equal("Face2", lines[0].imageAvatarFace.sprite.name);
    // Only the local player's line blinks.
    Assert.True(lines[2].imageBlink.gameObject.activeSelf && !lines[0].imageBlink.gameObject.activeSelf);
    Assert.False(lines[3].gameObject.activeSelf);
    // Only a room's master sees the start button, and here the local player joined someone else's
    // room.
    Assert.False(menu.buttonStartEvent.gameObject.activeSelf);
  }

  [Fact]
  public void Countdown_RunsWhileASecondPlayerIsInAndStartsTheRace()
  {
    menu.lobbyCountdown = 3f;
    Pick(2);
    Host.Run(1.5f);
    PhotonPlayer zed = Racer("Zed", 1);
    PhotonServer.Join(zed);
    Host.Run(1f);
    // With a second racer present, the 3 s countdown started, and 1 s later it reads 2.
    Assert.Equal("2", menu.textLobbyTimer.text);
    Assert.Same(menu.buttonStartEvent.gameObject, Selected);

    PhotonServer.Leave(zed);
    Host.Run(1f);
    // When the second racer leaves, the countdown stops and the start button is hidden.
    Assert.False(menu.buttonStartEvent.gameObject.activeSelf || RPCManager.instance.countdownStarted);

    PhotonServer.Join(Racer("Zed", 1));
    // When a racer rejoins, the countdown runs from the beginning again, and after 3.2 s event 2's
    // race scene has loaded.
    Host.Run(3.2f);
    Assert.Equal("Race2", SceneManager.GetActiveScene().name);
  }

  [Fact]
  public void StartRace_SavesTheOnlineRaceClosesTheRoomAndLoadsItsScene()
  {
    Pick(2);
    Host.Run(1.5f);
    PhotonServer.Join(Racer("Zed", 1));
    Host.Run(0.1f);
    Room room = PhotonNetwork.room;
    menu.buttonStartEvent.onClick.Invoke();
    Assert.Equal("race_button", SoundManager.Source2D.clip.name);
    // Pressing start plays race_button and shows the preload screen before the scene changes on
    // the next frame.
    Assert.True(Preload.instance.isActive);
    Host.RunFrame(0.02f);

    Assert.Equal("Race2", SceneManager.GetActiveScene().name);
    // The room is closed, so nobody else can join once the race starts.
    Assert.False(room.open);
    Host.Reset();
    // Player data read after Host.Reset still records an online race for event 2.
    PlayerData saved = UnitySingleton<PlayerDataManager>.instance.playerData;
    Assert.Equal(PlayerData.RaceType.ONLINE, saved.raceType);
    Assert.Equal(2, saved.lastOnlineEventId);
  }

  [Fact]
  public void Cancel_LeavesTheLobbyThenTheMenu()
  {
    Pick(1);
    Host.Run(1.5f);
    Host.Press("Cancel");
    Host.RunFrame(0.02f);
    Assert.False(menu.panelLobby.activeSelf);
    // The first Cancel leaves the lobby and shows this message while leaving the room.
    Assert.Equal("Leaving Race", menu.textOnlineMessage.text);
    Host.Run(0.1f);
    Assert.False(menu.panelOnlineMessage.activeSelf);
    Assert.Null(PhotonNetwork.room);
    // After leaving, the room is gone and focus is back on the event that was picked.
    Assert.Same(Event(1).gameObject, Selected);

    Host.Press("Cancel");
    Host.RunFrame(0.02f);
    Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
    // A second Cancel goes to MenuLobby, destroys the menu and then disconnects.
    Assert.False(menu);
    Host.Run(0.1f);
    Assert.False(PhotonNetwork.connected);

    SceneManager.LoadScene("OnlineMenu");
    menu = BuildOnlineMenu();
    // The escape button goes back to MenuLobby just as Cancel does.
    menu.buttonEscape.onClick.Invoke();
    Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
  }

  [Theory]
  [InlineData(false, "Disconnected from the server", 1.5f)]
  [InlineData(true, "Too many players are online. Please try again later.", 5f)]
  public void ConnectionTrouble_ShowsItsMessageThenGoesBack(bool tooManyPlayers, string message, float delay)
  {
    if (tooManyPlayers)
      PhotonServer.maxCcu = 3;
    Host.Run(0.1f);
    if (!tooManyPlayers)
    {
      PhotonServer.DropConnection();
      Host.Run(0.1f);
    }
    Assert.Equal(message, menu.textOnlineMessage.text);
    Host.Run(delay - 0.2f);
    // The menu waits out the delay first: 0.2 s before it ends, the scene is still the unnamed one
    // built here.
    Assert.Null(SceneManager.GetActiveScene().name);
    Host.Run(0.2f);
    Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
  }

  [Fact]
  public void Selection_TheFocusedEventIsRemembered()
  {
    Host.Run(0.1f);
    EventSystem.current.SetSelectedGameObject(Event(2).gameObject);
    Host.RunFrame(0.02f);
    // Focus on an event entry is remembered as the event system's first selection.
    Assert.Same(Event(2).gameObject, EventSystem.current.firstSelectedGameObject);

    Button inner = Make("Inner", Event(3).transform).AddComponent<Button>();
    EventSystem.current.SetSelectedGameObject(inner.gameObject);
    Host.RunFrame(0.02f);
    // Focus on a control inside an entry is remembered as the entry that holds it.
    Assert.Same(Event(3).gameObject, EventSystem.current.firstSelectedGameObject);
  }
}
