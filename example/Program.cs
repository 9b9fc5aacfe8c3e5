using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: Unity's part for the first screen. It builds the objects that live across scenes and
/// the online menu, gives the game server a few rooms of other players, then runs frames and prints
/// what the menu shows.
/// </summary>
static class Program
{
    static void Main()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "racing-game-example");
        Scene.BuildGame();
        PhotonServer.playersOutsideRooms = 3;
        PhotonServer.AddRoom(1, true, Scene.Racer("Kim", 1), Scene.Racer("Lou", 2));
        PhotonServer.AddRoom(2, false, Scene.Racer("Max", 1), Scene.Racer("Ned", 1), Scene.Racer("Oda", 2));
        PhotonServer.AddRoom(3, true, Scene.Racer("Pia", 2));
        OnlineMenuController menu = Scene.BuildOnlineMenu();

        Host.RunFrame(0.02f);
        Print(menu);
        Host.Run(0.1f);
        Print(menu);
    }

    static void Print(OnlineMenuController menu)
    {
        if (menu.panelOnlineMessage.activeSelf)
            Console.WriteLine("[message] " + menu.textOnlineMessage.text);
        Console.WriteLine("Mini avatar shown: " + MiniAvatar.instance.gameObject.activeSelf);
        if (!PhotonNetwork.insideLobby)
            return;
        Console.WriteLine(menu.textPlayersOnline.text + (menu.textSlash.activeSelf ? " / " + menu.textPlayersRacing.text : ""));
        foreach (OnlineEventUI eventUI in menu.panelContent.GetComponentsInChildren<OnlineEventUI>())
        {
            string eventName = ConfigurationController.instance.GetOnlineEventConfigurationById(eventUI.id).onlineEventName;
            string text = eventUI.textRoomCount.gameObject.activeSelf ? eventUI.textRoomCount.text : eventUI.textStartEvent.text;
            Console.WriteLine("  " + eventName + ": " + text + (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == eventUI.gameObject ? "   <" : ""));
        }
    }
}
