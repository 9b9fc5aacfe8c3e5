/*
 * Drives the online event menu. On start it fills each event button from configuration, then
 * either connects to Photon or, if already connected, refreshes the room list. While the menu is
 * enabled it handles MultiplayerConnector and RPCManager events. Clicking an event checks the car
 * class, publishes the player's car and avatar as custom properties and joins a room for that
 * event. The lobby panel then lists up to six racers, and the master client runs a shared
 * countdown once a second player arrives. selectedEventUI is shared state: Update keeps it in step
 * with UI focus, and ShowLobby and StartRace read the event configuration through it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class OnlineMenuController : MenuController
{
    /// <summary>
    /// Localized text used as a format string, with the event's class type filled into {0}.
    /// </summary>
    const string TEXT_CLASS_ERROR_KEY = "Class Error";
    /// <summary>
    /// Localized format string that receives the player count of the event's open room as {0}.
    /// </summary>
    const string TEXT_OPEN_RACES_KEY = "Open Races";

    public Button buttonEscape;
    public RectTransform panelContent;
    public Camera mainCamera;

    [Header("Main")]
    public TextMeshProUGUI textPlayersOnline;
    public TextMeshProUGUI textPlayersRacing;
    public GameObject textSlash;
    /// <summary>
    /// Seconds passed to RPCManager.StartCountdown when the master client sees a second player
    /// join.
    /// </summary>
    public float lobbyCountdown = 300f;

    [Header("Online Message")]
    public GameObject panelOnlineMessage;
    public TextMeshProUGUI textOnlineMessage;

    [Header("Lobby")]
    public GameObject panelLobby;
    public GameObject panelRacers;
    public TextMeshProUGUI textRaceStarts;
    public TextMeshProUGUI textLobbyTimer;
    public TextMeshProUGUI textLobbyName;
    public Button buttonStartEvent;

    private Color selectedPageColor = GlowButton.ConvertColor(132, 30, 16, 255);
    private Color deSelectedPageColor = GlowButton.ConvertColor(210, 75, 53, 255);
    /// <summary>
    /// Gathered with inactive children included, because unused racer lines are hidden.
    /// UpdateRacersLobby indexes the first six, so at least six must exist.
    /// </summary>
    private RacerLineOnlineUI[] racerLinesOnlineUI;
    /// <summary>
    /// Only active event buttons, in hierarchy order. OnClickEventUI indexes this array with
    /// eventId - 1, so the button with id n must sit at position n - 1.
    /// </summary>
    private OnlineEventUI[] onlineEventsUI;
    /// <summary>
    /// Defaults to the first event button. It changes when an event is focused or clicked and gives
    /// ShowLobby and StartRace their event configuration.
    /// </summary>
    private OnlineEventUI selectedEventUI;

    /// <summary>
    /// Set in Awake, so it points to the most recently awakened menu.
    /// </summary>
    public static OnlineMenuController instance;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    private void Start()
    {
        racerLinesOnlineUI = panelRacers.GetComponentsInChildren<RacerLineOnlineUI>(true);
        onlineEventsUI = panelContent.GetComponentsInChildren<OnlineEventUI>();
        // Throws if panelContent holds no active OnlineEventUI.
        selectedEventUI = onlineEventsUI[0];

        //reset the event selection because sometimes when entering the event menu again the event buttons already have a preselected event
        EventSystem.current.firstSelectedGameObject = null;
        EventSystem.current.SetSelectedGameObject(null);

        //initialize event buttons
        foreach (OnlineEventUI eventUI in onlineEventsUI)
        {
            int eventId = eventUI.id;
            // Buttons without a configuration keep their default poster and get no click handler.
            ConfigurationController.OnlineEventConfiguration eventConfig = ConfigurationController.instance.GetOnlineEventConfigurationById(eventId);

            if (eventConfig != null)
            {
                eventUI.imagePoster.sprite = eventConfig.posterImage;
                // Each button gets its own closure that captures this loop's eventId, so every
                // button joins its own event.
                eventUI.onClick.AddListener(OnClickEventUI(eventId));
            }
        }

        //make sure mini avatar controller is active
        MiniAvatar.instance.gameObject.SetActive(true);

        ConnectToPhoton();
    }

    private void ConnectToPhoton()
    {
        // When not connected, the message panel stays up until OnJoinedLobby_Online hides it. When
        // already connected, rooms are counted at once and focus returns to the last selected
        // event.
        if(!PhotonNetwork.connected)
        {
            MultiplayerConnector.instance.Connect();
            ShowOnlineMessage(true);
            textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ConnectToPhoton");
        } else
        {
            RefreshRoomList();
            EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
        }
    }

    private void OnEnable()
    {
        // These are static events, so each handler is removed again in OnDisable. Without that, a
        // disabled or destroyed menu would still be called.
        MultiplayerConnector.onConnectedToMaster += OnConnectedToMaster_Online;
        MultiplayerConnector.onDisconnectedFromPhoton += OnDisconnectedFromPhoton_Online;
        MultiplayerConnector.onJoinedRoom += OnJoinedRoom_Online;
        MultiplayerConnector.onLeftRoom += OnLeftRoom_Online;
        MultiplayerConnector.onPhotonRandomJoinFailed += OnPhotonRandomJoinFailed_Online;
        MultiplayerConnector.onPhotonPlayerConnected += OnPhotonPlayerConnected_Online;
        MultiplayerConnector.onPhotonPlayerDisconnected += OnPhotonPlayerDisconnected_Online;
        MultiplayerConnector.onJoinedLobby += OnJoinedLobby_Online;
        MultiplayerConnector.onReceivedRoomListUpdate += OnReceivedRoomListUpdate_Online;
        MultiplayerConnector.onPhotonMaxCccuReached += OnPhotonMaxCccuReached_Online;

        RPCManager.onCountdown += OnCountdown;
    }

    private void OnDisable()
    {
        MultiplayerConnector.onConnectedToMaster -= OnConnectedToMaster_Online;
        MultiplayerConnector.onDisconnectedFromPhoton -= OnDisconnectedFromPhoton_Online;
        MultiplayerConnector.onJoinedRoom -= OnJoinedRoom_Online;
        MultiplayerConnector.onLeftRoom -= OnLeftRoom_Online;
        MultiplayerConnector.onPhotonRandomJoinFailed -= OnPhotonRandomJoinFailed_Online;
        MultiplayerConnector.onPhotonPlayerConnected -= OnPhotonPlayerConnected_Online;
        MultiplayerConnector.onPhotonPlayerDisconnected -= OnPhotonPlayerDisconnected_Online;
        MultiplayerConnector.onJoinedLobby -= OnJoinedLobby_Online;
        MultiplayerConnector.onReceivedRoomListUpdate -= OnReceivedRoomListUpdate_Online;
        MultiplayerConnector.onPhotonMaxCccuReached -= OnPhotonMaxCccuReached_Online;

        RPCManager.onCountdown -= OnCountdown;
    }

    private void OnConnectedToMaster_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnConnectedToMaster");
    }

    private void OnJoinedLobby_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnJoinedLobby"); 
        ShowOnlineMessage(false);
        RefreshRoomList();
        EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;

        //make sure mini avatar controller is active
        MiniAvatar.instance.gameObject.SetActive(true);
    }

    private void OnReceivedRoomListUpdate_Online()
    {
        RefreshRoomList();
    }

    /// <summary>
    /// The message stays on screen for five seconds before the scene changes to MenuLobby.
    /// </summary>
    private void OnPhotonMaxCccuReached_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnPhotonMaxCccuReached");
        ShowOnlineMessage(true);
        DOVirtual.DelayedCall(5, () =>
        {
            SceneManager.LoadScene("MenuLobby");
        });
    }

    /// <summary>
    /// Does nothing outside the Photon lobby, so the labels keep their last values there.
    /// </summary>
    private void RefreshRoomList()
    {
        if (PhotonNetwork.insideLobby)
        {
            Dictionary<int, int> openEventRoomPlayerCount = new Dictionary<int, int>();
            int totalRacingPlayers = 0;
            int totalOnlinePlayers = 0;

            RoomInfo[] rooms = PhotonNetwork.GetRoomList();
            foreach (RoomInfo room in rooms)
            {
                // Each listed room must carry its event id as an int under "C0". The cast assumes
                // this for every room, open or closed.
                int eventId = (int)room.customProperties["C0"];

                if (room.open)
                {
                    int roomPlayerCount = room.playerCount;

                    // When several open rooms share an event, the later room overwrites the
                    // earlier one instead of adding to it. For example, open rooms for event 2
                    // with 3 and then 1 players show 1.
                    if (openEventRoomPlayerCount.ContainsKey(eventId))
                    {
                        openEventRoomPlayerCount[eventId] = roomPlayerCount;
                    }
                    else
                    {
                        openEventRoomPlayerCount.Add(eventId, roomPlayerCount);
                    }
                }
                else
                {
                    // Players in closed rooms are added to the racing total.
                    totalRacingPlayers += room.playerCount;
                }
            }

            //initialize event buttons
            foreach (OnlineEventUI eventUI in onlineEventsUI)
            {
                int playerCount = 0;
                if (openEventRoomPlayerCount.ContainsKey(eventUI.id))
                {
                    playerCount = openEventRoomPlayerCount[eventUI.id];
                }

                eventUI.textRoomCount.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue(TEXT_OPEN_RACES_KEY), playerCount);
                // With a count of 0, the count text is hidden and the start-event text is shown.
                // Any positive count swaps the two.
                eventUI.textRoomCount.gameObject.SetActive(playerCount > 0);
                eventUI.textStartEvent.gameObject.SetActive(playerCount == 0);
            }

            totalOnlinePlayers = PhotonNetwork.countOfPlayers;
            textPlayersOnline.text = totalOnlinePlayers + " " + SmartLocalization.LanguageManager.Instance.GetTextValue("Players Online");
            textPlayersRacing.text = totalRacingPlayers + " " + SmartLocalization.LanguageManager.Instance.GetTextValue("Players Racing");
            // The racing label and its slash appear only while someone is racing, so a count of
            // zero hides both.
            textPlayersRacing.gameObject.SetActive(totalRacingPlayers > 0);
            textSlash.SetActive(totalRacingPlayers > 0);
        }
    }

    private void OnDisconnectedFromPhoton_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnDisconnectedFromPhoton");
        // After 1.5 seconds the message is hidden and the menu returns to MenuLobby.
        DOVirtual.DelayedCall(1.5f, () =>
        {
            ShowOnlineMessage(false);
            SceneManager.LoadScene("MenuLobby");
        });
    }

    private void OnJoinedRoom_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnJoinedRoom");
        // Racer lines are filled at once while the message is still visible. After 1.5 seconds
        // ShowLobby swaps panels and refreshes the lines again.
        UpdateRacersLobby();
        DOVirtual.DelayedCall(1.5f, () =>
        {
            ShowOnlineMessage(false);            
            ShowLobby(true);
        });
    }

    private void OnPhotonRandomJoinFailed_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnPhotonRandomJoinFailed");
    }

    private void OnPhotonPlayerConnected_Online(PhotonPlayer player)
    {
        UpdateRacersLobby();

        //if there are 2 or more players start countdown
        if (PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length > 1 && !RPCManager.instance.countdownStarted)
        {
            RPCManager.instance.StartCountdown(lobbyCountdown, true);
            buttonStartEvent.gameObject.SetActive(true);
            EventSystem.current.firstSelectedGameObject = buttonStartEvent.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonStartEvent.gameObject);
        }
    }

    private void OnPhotonPlayerDisconnected_Online(PhotonPlayer player)
    {
        UpdateRacersLobby();

        // When the master client sees one player or fewer, it stops the countdown and hides the
        // start button again.
        if (PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length <= 1)
        {
            RPCManager.instance.StopCountDown();
            buttonStartEvent.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// A false isCounting is ignored. Otherwise the timer shows as a whole number, so 12.7 displays
    /// "12". At 0 the timer both displays and starts the race; below 0 it only starts the race.
    /// </summary>
    private void OnCountdown(float timer, bool isCounting)
    {
        //start countdown
        if (isCounting)
        {
            textRaceStarts.gameObject.SetActive(true);
            if (timer >= 0)
            {
                textLobbyTimer.text = ((int)timer).ToString();
            }

            if (timer <= 0)
            {
                StartRaceCountdown();
            }
        }
    }

    private void StartRaceCountdown()
    {
        // Only the master client asks RPCManager to start the race, but every client stops its
        // local countdown.
        if(PhotonNetwork.isMasterClient)
        {
            RPCManager.instance.StartRaceLobby();
        }

        RPCManager.instance.StopCountDown();
    }

    private void OnLeftRoom_Online()
    {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Leaving Race");
        // The "Leaving Race" panel stays up until something calls ShowOnlineMessage(false), such
        // as OnJoinedLobby_Online.
        ShowOnlineMessage(true);
        RefreshRoomList();

        RPCManager.instance.StopCountDown();
    }

    protected override void InitializeButtons()
    {
        base.InitializeButtons();

        // Only loads MenuLobby. Update disconnects from Photon first when it triggers this through
        // cancel.
        buttonEscape.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_cancel_back");
            SceneManager.LoadScene("MenuLobby");
        });

        // Runs the same path as the countdown reaching zero, so the master client can start the
        // race before the timer ends.
        buttonStartEvent.onClick.AddListener(() => {

            SoundManager.PlaySFX("menu_selection");
            StartRaceCountdown();
        });
    }


    protected override void Update()
    {
        base.Update();

        //when lobby is on use cancel button to leave the lobby and go back to event select
        if (IsCancelPressed() && !Preload.instance.isActive && !panelOnlineMessage.activeInHierarchy)
        {
            // Inside the lobby, cancel leaves the room and returns focus to the selected event.
            // Elsewhere it disconnects and goes back to MenuLobby.
            if (panelLobby.activeInHierarchy)
            {
                SoundManager.PlaySFX("menu_cancel_back");
                PhotonNetwork.LeaveRoom();
                ShowLobby(false);
                textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Leaving Race");
                ShowOnlineMessage(true);

                EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
                EventSystem.current.SetSelectedGameObject(selectedEventUI.gameObject);
            }
            else
            {
                MultiplayerConnector.instance.Disconnect();
                buttonEscape.onClick.Invoke();
            }
        }

        //update selection
        GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        if (currentSelectedGameObject != null)
        {
            // A focused Button is looked up first, then an OnlineEventUI. The parent search maps a
            // button inside an event card to that card. Focus on anything outside an event card
            // leaves selectedEventUI unchanged.
            Selectable selectable = currentSelectedGameObject.GetComponent<Button>();
            if (selectable == null)
            {
                selectable = currentSelectedGameObject.GetComponent<OnlineEventUI>();
            }

            if (selectable)
            {
                OnlineEventUI eventUI = selectable.GetComponentInParent<OnlineEventUI>();

                //if selected game game object is an online event update it
                if (selectable.GetType() == typeof(OnlineEventUI))
                {
                    eventUI = (OnlineEventUI)selectable;
                }

                if (eventUI)
                {
                    selectedEventUI = eventUI;
                    EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
                }
            }
        }
    }


    //logic

    UnityAction OnClickEventUI(int eventId) {
        return () =>
        {
            SoundManager.PlaySFX("menu_select");
            ConfigurationController.OnlineEventConfiguration eventConfig = ConfigurationController.instance.GetOnlineEventConfigurationById(eventId);
            ConfigurationController.CarConfiguration playerCarConfig = ConfigurationController.instance.GetCarById(playerData.selectedCarId);

            //don't allow player to click event button if player doesn't have car that suits the restriction
            if (eventConfig.isClassRestricted && !CheckCarClass(playerCarConfig.classType, eventConfig.classType))
            {
                string message = SmartLocalization.LanguageManager.Instance.GetTextValue(TEXT_CLASS_ERROR_KEY);
                string messageResult = string.Format(message, eventConfig.classType);

                ShowMessage(messageResult, onlineEventsUI[eventId - 1].gameObject);
                return;
            }

            selectedEventUI = onlineEventsUI[eventId - 1];
            // Clears UI focus while the join is in progress.
            EventSystem.current.firstSelectedGameObject = null;
            EventSystem.current.SetSelectedGameObject(null);

            //set properties
            PlayerData.CarProfile selectedCarProfile = playerData.GetCarById(playerData.selectedCarId);
            int carColorId = selectedCarProfile.colorId;

            // UpdateRacersLobby reads carId and the four avatar ids back for every player by these
            // exact keys. carColorId and upgradeLevel are not read in this file.
            Hashtable playerProperties = new Hashtable();
            playerProperties.Add("carId", playerData.selectedCarId);
            playerProperties.Add("carColorId", carColorId);
            playerProperties.Add("avatarFaceId", playerData.avatarFaceId);
            playerProperties.Add("avatarGoggleId", playerData.avatarGoggleId);
            playerProperties.Add("avatarHelmetId", playerData.avatarHelmetId);
            playerProperties.Add("avatarMoustacheId", playerData.avatarMoustacheId);
            playerProperties.Add("upgradeLevel", playerData.GetCarById(playerData.selectedCarId).upgradeLevel);
            PhotonNetwork.SetPlayerCustomProperties(playerProperties);

            // The name is taken from Steam only when SteamManager is initialized; otherwise
            // playerName is left as it was.
            if (SteamManager.Initialized)
            {
                PhotonNetwork.playerName = SteamFriends.GetPersonaName();
            }

            // The result arrives through OnJoinedRoom_Online or OnPhotonRandomJoinFailed_Online,
            // which update the message text shown below.
            MultiplayerConnector.instance.JoinRoom(eventConfig.id);

            ShowOnlineMessage(true);
            textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Looking for Open Races");
        };
    }

    /// <summary>
    /// Showing the panel hides the mini avatar, but hiding it does not bring the avatar back.
    /// OnJoinedLobby_Online and ShowLobby(false) do that.
    /// </summary>
    private void ShowOnlineMessage(bool isShow)
    {
        panelOnlineMessage.SetActive(isShow);

        //hide mini avatar
        if (isShow)
        {
            MiniAvatar.instance.gameObject.SetActive(false);
        }
    }

    private void ShowLobby(bool isShow)
    {
        panelLobby.SetActive(isShow);

        if(isShow)
        {
            // The start button is hidden on every open of the lobby. It reappears only on the
            // master client, through the player-connected handler.
            buttonStartEvent.gameObject.SetActive(false);

            //update lobby data
            ConfigurationController.OnlineEventConfiguration eventConfig = ConfigurationController.instance.GetOnlineEventConfigurationById(selectedEventUI.id);
            textLobbyName.text = eventConfig.onlineEventName;

            UpdateRacersLobby();
        } else
        {
            //make sure mini avatar controller is active
            MiniAvatar.instance.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Player i fills racer line i across six fixed lines. Players beyond six are not shown, and
    /// unused lines are hidden. The local player's line shows the blink image.
    /// </summary>
    private void UpdateRacersLobby()
    {
        PhotonPlayer[] playerList = PhotonNetwork.playerList;
        for (int i = 0; i < 6; i++)
        {
            RacerLineOnlineUI lineUI = racerLinesOnlineUI[i];
            if (playerList.Length > i)
            {
                PhotonPlayer player = playerList[i];
                lineUI.SetActive(true);
                // These casts require every player in the room to have set these int properties,
                // as OnClickEventUI does before joining.
                int carId = (int)player.customProperties["carId"];
                int avatarFaceId = (int)player.customProperties["avatarFaceId"];
                int avatarGoggleId = (int)player.customProperties["avatarGoggleId"];
                int avatarHelmetId = (int)player.customProperties["avatarHelmetId"];
                int avatarMoustacheId = (int)player.customProperties["avatarMoustacheId"];

                ConfigurationController.CarConfiguration carConfig = ConfigurationController.instance.GetCarById(carId);

                lineUI.textName.text = player.name;
                lineUI.textCar.text = carConfig.carName;
                lineUI.imageBlink.gameObject.SetActive(player.ID == PhotonNetwork.player.ID);
                lineUI.imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(avatarHelmetId).sprite;
                lineUI.imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(avatarFaceId).sprite;
                lineUI.imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(avatarGoggleId).sprite;
                lineUI.imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(avatarMoustacheId).sprite;
            } else
            {
                lineUI.SetActive(false);
            }
        }

        //if 1 player is left lobby cannot run countdown, so show a text to show that we are waiting for more players
        if (PhotonNetwork.room.playerCount == 1)
        {
            textRaceStarts.gameObject.SetActive(false);
            textLobbyTimer.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Waiting for players");
        }
    }

    /// <summary>
    /// Records an online race and the last event id, then saves. The master client closes the room
    /// before the race scene is loaded through Preload.
    /// </summary>
    public void StartRace()
    {
        SoundManager.PlaySFX("race_button");
        ConfigurationController.OnlineEventConfiguration eventConfig = ConfigurationController.instance.GetOnlineEventConfigurationById(selectedEventUI.id);

        //set properties for gameplay
        ConfigurationController.RaceConfiguration raceConfig = ConfigurationController.instance.GetRaceConfigurationById(eventConfig.raceId);
        playerData.raceType = PlayerData.RaceType.ONLINE;
        playerData.lastOnlineEventId = selectedEventUI.id;
        PlayerDataManager.Save();

        //close room
        if (PhotonNetwork.isMasterClient)
        {
            // A closed room no longer counts as open in RefreshRoomList, so its players move to
            // the racing total.
            PhotonNetwork.room.open = false;
        }

        Preload.instance.LoadScene(raceConfig.sceneName, false);
    }

    static bool CheckCarClass(ConfigurationController.ClassType carClass, ConfigurationController.ClassType eventClass)
    {
        // A car matches its own class, and a SPECIAL car also qualifies for class A events. For
        // example, a SPECIAL car returns true for A and false for B.
        return carClass == eventClass || (eventClass == ConfigurationController.ClassType.A && carClass == ConfigurationController.ClassType.SPECIAL);
    }
}
