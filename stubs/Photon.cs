// Stand-in for Photon PUN (classic) and its game server, kept in process. As with the real one, what a
// call causes reaches the scripts on a later frame, by PUN's callback names. PhotonServer holds what a
// run sets on the server side: rooms of other players, players joining or leaving this client's room,
// a cap on players online and a dropped connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
  /// <summary>Photon's Hashtable: a missing key reads as null.</summary>
  public class Hashtable : Dictionary<object, object>
  {
    public new object this[object key]
    {
      get { object value; TryGetValue(key, out value); return value; }
      set { base[key] = value; }
    }
  }
}

public enum PhotonTargets { All, Others, MasterClient }

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public struct PhotonMessageInfo { }

public interface IPunObservable
{
  void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

/// <summary>The values an observed script writes, read back in the same order.</summary>
public class PhotonStream
{
  readonly List<object> data;
  int readIndex;

  public PhotonStream(bool write, object[] incomingData)
  {
    isWriting = write;
    data = incomingData == null ? new List<object>() : incomingData.ToList();
  }

  public bool isWriting { get; private set; }
  public void SendNext(object obj) { data.Add(obj); }
  public object ReceiveNext() { return data[readIndex++]; }
  public object[] ToArray() { return data.ToArray(); }
}

public class PhotonPlayer
{
  public int ID { get; internal set; }
  public string name;
  public readonly Hashtable customProperties = new Hashtable();

  public PhotonPlayer(string name, Hashtable properties)
  {
    ID = -1;
    this.name = name;
    if (properties != null)
      foreach (KeyValuePair<object, object> property in properties)
        customProperties[property.Key] = property.Value;
  }
}

public class RoomInfo
{
  internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
  internal string[] lobbyProperties = new string[0];
  internal byte maxPlayers;
  int lastPlayerId;

  public string name { get; internal set; }
  public Hashtable customProperties { get; internal set; }
  public bool open { get; set; } = true;
  public int playerCount { get { return players.Count; } }

  /// <summary>The player who has been in the room longest.</summary>
  internal PhotonPlayer masterClient { get { return players.OrderBy(p => p.ID).FirstOrDefault(); } }

  internal void Add(PhotonPlayer player)
  {
    player.ID = ++lastPlayerId;
    players.Add(player);
  }
}

public class Room : RoomInfo { }

public class TypedLobby { }

public class RoomOptions
{
  public byte maxPlayers;
  public Hashtable customRoomProperties = new Hashtable();
  public string[] customRoomPropertiesForLobby = new string[0];
}

public class PhotonView : MonoBehaviour
{
  public int ownerId;

  /// <summary>Mine when the local player owns it; a scene object (owner 0) is the master client's.</summary>
  public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

  /// <summary>Runs the [PunRPC] method on this client when the target includes it; other clients run their own.</summary>
  public void RPC(string methodName, PhotonTargets target, params object[] parameters)
  {
    if (target == PhotonTargets.Others || (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient))
      return;
    foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
      foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        if (method.Name == methodName && method.IsDefined(typeof(PunRPC)))
          method.Invoke(behaviour, parameters);
  }
}

/// <summary>The client's state, and the server's answers, which it hands to the scripts a frame after the call.</summary>
internal class PhotonHandler : MonoBehaviour
{
  internal readonly List<KeyValuePair<int, Action>> answers = new List<KeyValuePair<int, Action>>();
  internal readonly List<Room> rooms = new List<Room>();
  internal readonly PhotonPlayer player = new PhotonPlayer(string.Empty, null);
  internal Room room;
  internal bool connected, insideLobby;
  internal int maxCcu, playersOutsideRooms;

  internal void Answer(Action answer) { answers.Add(new KeyValuePair<int, Action>(Time.frameCount, answer)); }

  void Update()
  {
    foreach (KeyValuePair<int, Action> answer in answers.Where(a => a.Key < Time.frameCount).ToArray())
    {
      answers.Remove(answer);
      answer.Value();
    }
  }

  internal void Enter(Room joined)
  {
    joined.Add(player);
    room = joined;
    insideLobby = false;
    Host.Broadcast("OnJoinedRoom");
  }

  internal void Leave()
  {
    if (room == null)
      return;
    room.players.Remove(player);
    if (room.playerCount == 0)
      rooms.Remove(room);
    room = null;
    player.ID = -1;
  }

  internal void Disconnect()
  {
    Answer(() =>
    {
      Leave();
      connected = insideLobby = false;
      Host.Broadcast("OnDisconnectedFromPhoton");
    });
  }
}

public static class PhotonNetwork
{
  static PhotonHandler handler;

  internal static PhotonHandler Handler
  {
    get
    {
      if (!handler)
        handler = Host.MakeKept<PhotonHandler>("PhotonMono");
      return handler;
    }
  }

  public static bool connected { get { return Handler.connected; } }
  public static bool insideLobby { get { return Handler.insideLobby; } }
  public static PhotonPlayer player { get { return Handler.player; } }
  public static Room room { get { return Handler.room; } }
  public static string playerName { get { return player.name; } set { player.name = value; } }
  public static PhotonPlayer[] playerList { get { return room == null ? new[] { player } : room.players.ToArray(); } }
  public static bool isMasterClient { get { return room != null && room.masterClient == player; } }

  /// <summary>Players in rooms and outside them, this client included once connected.</summary>
  public static int countOfPlayers
  {
    get { return Handler.playersOutsideRooms + Handler.rooms.Sum(r => r.playerCount) + (connected && room == null ? 1 : 0); }
  }

  /// <summary>The rooms listed in the lobby, open and closed.</summary>
  public static RoomInfo[] GetRoomList() { return insideLobby ? Handler.rooms.ToArray() : new RoomInfo[0]; }

  public static bool ConnectUsingSettings(string gameVersion)
  {
    Handler.Answer(() =>
    {
      if (Handler.maxCcu > 0 && countOfPlayers >= Handler.maxCcu)
      {
        Host.Broadcast("OnPhotonMaxCccuReached");
        return;
      }
      Handler.connected = true;
      Host.Broadcast("OnConnectedToMaster");
    });
    return true;
  }

  public static void Disconnect() { Handler.Disconnect(); }

  public static bool JoinLobby()
  {
    Handler.Answer(() =>
    {
      Handler.insideLobby = true;
      Host.Broadcast("OnJoinedLobby");
      Host.Broadcast("OnReceivedRoomListUpdate");
    });
    return true;
  }

  /// <summary>Joins an open room that isn't full and whose lobby-listed properties match the expected ones.</summary>
  public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
  {
    Handler.Answer(() =>
    {
      Room found = Handler.rooms.FirstOrDefault(r => r.open && (r.maxPlayers == 0 || r.playerCount < r.maxPlayers)
        && (expectedMaxPlayers == 0 || r.maxPlayers == expectedMaxPlayers)
        && expectedCustomRoomProperties.All(p => r.lobbyProperties.Contains(p.Key) && Equals(r.customProperties[p.Key], p.Value)));
      if (found != null)
        Handler.Enter(found);
      else
        Host.Broadcast("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
    });
    return true;
  }

  /// <summary>Makes a room, which this client joins as its master.</summary>
  public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
  {
    Handler.Answer(() =>
    {
      Room created = new Room
      {
        name = roomName ?? Guid.NewGuid().ToString(),
        customProperties = roomOptions.customRoomProperties,
        lobbyProperties = roomOptions.customRoomPropertiesForLobby,
        maxPlayers = roomOptions.maxPlayers
      };
      Handler.rooms.Add(created);
      Handler.Enter(created);
    });
    return true;
  }

  /// <summary>Back on the master server after leaving, as PUN is.</summary>
  public static bool LeaveRoom()
  {
    Handler.Answer(() =>
    {
      Handler.Leave();
      Host.Broadcast("OnLeftRoom");
      Host.Broadcast("OnConnectedToMaster");
    });
    return true;
  }

  public static void SetPlayerCustomProperties(Hashtable customProperties)
  {
    foreach (KeyValuePair<object, object> property in customProperties)
      player.customProperties[property.Key] = property.Value;
  }
}

/// <summary>The server side, set by a run.</summary>
public static class PhotonServer
{
  public static int maxCcu { set { PhotonNetwork.Handler.maxCcu = value; } }
  public static int playersOutsideRooms { set { PhotonNetwork.Handler.playersOutsideRooms = value; } }

  /// <summary>A room of other players for an event, listed in the lobby by its "C0".</summary>
  public static Room AddRoom(int eventId, bool open, params PhotonPlayer[] players)
  {
    PhotonHandler handler = PhotonNetwork.Handler;
    Room room = new Room { name = "Room " + (handler.rooms.Count + 1), customProperties = new Hashtable { { "C0", eventId } }, lobbyProperties = new[] { "C0" }, open = open, maxPlayers = 6 };
    foreach (PhotonPlayer player in players)
      room.Add(player);
    handler.rooms.Add(room);
    if (handler.insideLobby)
      handler.Answer(() => Host.Broadcast("OnReceivedRoomListUpdate"));
    return room;
  }

  /// <summary>Another player joins this client's room.</summary>
  public static void Join(PhotonPlayer player)
  {
    PhotonNetwork.Handler.Answer(() =>
    {
      PhotonNetwork.room.Add(player);
      Host.Broadcast("OnPhotonPlayerConnected", player);
    });
  }

  /// <summary>Another player leaves this client's room.</summary>
  public static void Leave(PhotonPlayer player)
  {
    PhotonNetwork.Handler.Answer(() =>
    {
      PhotonNetwork.room.players.Remove(player);
      Host.Broadcast("OnPhotonPlayerDisconnected", player);
    });
  }

  public static void DropConnection() { PhotonNetwork.Handler.Disconnect(); }
}
