using System;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Connects to Photon and passes PUN's callbacks on as static events. It lives across scenes.
/// </summary>
public class MultiplayerConnector : MonoBehaviour
{
    const string GAME_VERSION = "1";
    const string EVENT_ID_KEY = "C0";
    // The lobby shows six racer lines.
    const byte MAX_PLAYERS = 6;

    public static MultiplayerConnector instance;

    public static event Action onConnectedToMaster;
    public static event Action onDisconnectedFromPhoton;
    public static event Action onJoinedRoom;
    public static event Action onLeftRoom;
    public static event Action onPhotonRandomJoinFailed;
    public static event Action<PhotonPlayer> onPhotonPlayerConnected;
    public static event Action<PhotonPlayer> onPhotonPlayerDisconnected;
    public static event Action onJoinedLobby;
    public static event Action onReceivedRoomListUpdate;
    public static event Action onPhotonMaxCccuReached;

    private int eventId;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Connect()
    {
        PhotonNetwork.ConnectUsingSettings(GAME_VERSION);
    }

    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Joins an open room of the event; when there is none, OnPhotonRandomJoinFailed makes one.
    /// </summary>
    public void JoinRoom(int eventId)
    {
        this.eventId = eventId;
        PhotonNetwork.JoinRandomRoom(new Hashtable { { EVENT_ID_KEY, eventId } }, MAX_PLAYERS);
    }

    void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby();
        Raise(onConnectedToMaster);
    }

    void OnPhotonRandomJoinFailed()
    {
        // The event id is listed in the lobby, so that other players' random joins can find the room.
        RoomOptions roomOptions = new RoomOptions
        {
            maxPlayers = MAX_PLAYERS,
            customRoomProperties = new Hashtable { { EVENT_ID_KEY, eventId } },
            customRoomPropertiesForLobby = new[] { EVENT_ID_KEY }
        };
        PhotonNetwork.CreateRoom(null, roomOptions, null);
        Raise(onPhotonRandomJoinFailed);
    }

    void OnJoinedLobby() { Raise(onJoinedLobby); }
    void OnReceivedRoomListUpdate() { Raise(onReceivedRoomListUpdate); }
    void OnJoinedRoom() { Raise(onJoinedRoom); }
    void OnLeftRoom() { Raise(onLeftRoom); }
    void OnDisconnectedFromPhoton() { Raise(onDisconnectedFromPhoton); }
    void OnPhotonMaxCccuReached() { Raise(onPhotonMaxCccuReached); }

    void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (onPhotonPlayerConnected != null)
            onPhotonPlayerConnected(player);
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (onPhotonPlayerDisconnected != null)
            onPhotonPlayerDisconnected(player);
    }

    static void Raise(Action action)
    {
        if (action != null)
            action();
    }
}
