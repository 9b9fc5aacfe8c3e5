/*
 * Sets up the objects the game's scenes would hold, so the program can run without loading a
 * scene. BuildGame makes the persistent root with configuration data, player data, the scene
 * loader, the Photon connector, the RPC manager, the event system and the mini avatar.
 * BuildOnlineMenu then makes the online menu with its event buttons, its lobby racer lines and its
 * panels. Racer makes other players whose property ids all point at entries that BuildGame adds,
 * so the menu can look up their cars and avatar parts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Builds in code what the game's scenes hold, as Unity would load them: each root is made inactive,
/// its fields are set, then it is activated.
/// </summary>
public static class Scene
{
    /// <summary>A new object under the parent, so that it wakes only when that parent is active.</summary>
    public static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        GameObject gameObject = new GameObject(name);
        // Passing active false keeps this object and its children asleep even after the root is
        // activated; PanelOnlineMessage, PanelLobby and ButtonStartEvent start hidden this way.
        gameObject.SetActive(active);
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    public static Sprite MakeSprite(string name)
    {
        // A bare Sprite with only its name set, so each configured part and poster gets its own
        // object that can be told apart.
        return new Sprite { name = name };
    }

    static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        // Adds T on a fresh child object, for example Add<Image>("Helmet", miniAvatar.transform)
        // for the mini avatar's helmet image.
        return Make(name, parent, active).AddComponent<T>();
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        // An empty text by default keeps a label's text from being null before the menu fills it.
        TextMeshProUGUI label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>Another player, with the properties that the menu sets before joining.</summary>
    public static PhotonPlayer Racer(string name, int carId)
    {
        // Every id here resolves in BuildGame's data: carId 1 is the Roadster (class A) and carId
        // 2 the Prototype (SPECIAL); color 1, face 2, goggle 1, helmet 2 and moustache 1 all
        // exist.
        return new PhotonPlayer(name, new Hashtable { { "carId", carId }, { "carColorId", 1 }, { "avatarFaceId", 2 }, { "avatarGoggleId", 1 },
            { "avatarHelmetId", 2 }, { "avatarMoustacheId", 1 }, { "upgradeLevel", 0 } });
    }

    /// <summary>The objects that live across scenes: configuration, player data, loader, network, UI selection and the mini avatar.</summary>
    public static void BuildGame()
    {
        GameObject root = Make("Game", null, false);
        // DontDestroyOnLoad keeps the root and everything under it when Preload loads another
        // scene.
        Object.DontDestroyOnLoad(root);
        ConfigurationController configuration = Add<ConfigurationController>("Configuration", root.transform);
        configuration.cars.Add(new ConfigurationController.CarConfiguration { id = 1, carName = "Roadster", classType = ConfigurationController.ClassType.A });
        configuration.cars.Add(new ConfigurationController.CarConfiguration { id = 2, carName = "Prototype", classType = ConfigurationController.ClassType.SPECIAL });
        configuration.colors.Add(new ConfigurationController.ColorConfiguration { id = 1, color = new Color(0.8f, 0.1f, 0.1f) });
        // Ids 1 and 2 exist for each avatar part, so Racer's helmet 2 and face 2 both resolve.
        for (int id = 1; id <= 2; id++)
        {
            configuration.avatarHelmets.Add(new ConfigurationController.AvatarHelmetConfiguration { id = id, sprite = MakeSprite("Helmet" + id), externalColor = Color.white, internalColor = Color.black });
            configuration.avatarGoggles.Add(new ConfigurationController.AvatarGoggleConfiguration { id = id, sprite = MakeSprite("Goggle" + id) });
            configuration.avatarMoustaches.Add(new ConfigurationController.AvatarMoustacheConfiguration { id = id, sprite = MakeSprite("Moustache" + id) });
            configuration.avatarFaces.Add(new ConfigurationController.AvatarFaceConfiguration { id = id, sprite = MakeSprite("Face" + id) });
        }
        // These are parallel arrays indexed by id - 1: event 1 is Sunday Cup (A), event 2 is Class
        // A Trophy (A) and event 3 is Special Challenge (SPECIAL).
        string[] eventNames = { "Sunday Cup", "Class A Trophy", "Special Challenge" };
        ConfigurationController.ClassType[] classes = { ConfigurationController.ClassType.A, ConfigurationController.ClassType.A, ConfigurationController.ClassType.SPECIAL };
        for (int id = 1; id <= 3; id++)
        {
            // With isClassRestricted set to id > 1, only event 1 is open to any class. Each
            // event's raceId equals its id, and race n loads scene "Race" + n.
            configuration.onlineEvents.Add(new ConfigurationController.OnlineEventConfiguration { id = id, onlineEventName = eventNames[id - 1], posterImage = MakeSprite("Poster" + id),
                isClassRestricted = id > 1, classType = classes[id - 1], raceId = id });
            configuration.races.Add(new ConfigurationController.RaceConfiguration { id = id, sceneName = "Race" + id });
        }
        // Its Awake reads playerData.json under Application.persistentDataPath, which Program sets
        // to a temp folder before this runs.
        Add<PlayerDataManager>("PlayerData", root.transform);
        Add<Preload>("Preload", root.transform);
        Add<MultiplayerConnector>("MultiplayerConnector", root.transform);
        Add<RPCManager>("RPCManager", root.transform);
        // MenuController reads and sets the selection through EventSystem.current, so the event
        // system must exist before the menu is built.
        Add<EventSystem>("EventSystem", root.transform);
        MiniAvatar miniAvatar = Add<MiniAvatar>("MiniAvatar", root.transform);
        miniAvatar.imageAvatarHelmet = Add<Image>("Helmet", miniAvatar.transform);
        miniAvatar.imageAvatarGoggle = Add<Image>("Goggle", miniAvatar.transform);
        miniAvatar.imageAvatarMoustache = Add<Image>("Moustache", miniAvatar.transform);
        miniAvatar.imageAvatarFace = Add<Image>("Face", miniAvatar.transform);
        // Activating the root wakes all the components above at once, after their lists and image
        // fields are filled in.
        root.SetActive(true);
    }

    /// <summary>The online menu scene: three events, the online message, the lobby with six racer lines and the message panel.</summary>
    public static OnlineMenuController BuildOnlineMenu()
    {
        // The root stays inactive until every field is set, because MenuController's Awake adds a
        // listener to buttonMessageOk and would find it null if it ran earlier.
        GameObject root = Make("OnlineMenu", null, false);
        OnlineMenuController menu = root.AddComponent<OnlineMenuController>();
        // The root's own transform serves as the canvas; no Canvas component is added.
        Transform canvas = root.transform;
        menu.mainCamera = Add<Camera>("Main Camera", canvas);
        menu.buttonEscape = Add<Button>("ButtonEscape", canvas);
        menu.panelContent = Make("PanelContent", canvas).AddComponent<RectTransform>();
        // Button ids 1 to 3 match the online event ids in the configuration. Program finds these
        // buttons under panelContent through GetComponentsInChildren.
        for (int id = 1; id <= 3; id++)
        {
            OnlineEventUI eventUI = Add<OnlineEventUI>("Event" + id, menu.panelContent);
            eventUI.id = id;
            eventUI.imagePoster = Add<Image>("Poster", eventUI.transform);
            eventUI.textRoomCount = Text("TextRoomCount", eventUI.transform);
            // Program prints this starting text when textRoomCount is hidden.
            eventUI.textStartEvent = Text("TextStartEvent", eventUI.transform, "Start a race");
        }
        menu.textPlayersOnline = Text("TextPlayersOnline", canvas);
        menu.textSlash = Text("TextSlash", canvas, "/").gameObject;
        menu.textPlayersRacing = Text("TextPlayersRacing", canvas);
        menu.panelOnlineMessage = Make("PanelOnlineMessage", canvas, false);
        menu.textOnlineMessage = Text("TextOnlineMessage", menu.panelOnlineMessage.transform);
        menu.panelLobby = Make("PanelLobby", canvas, false);
        menu.panelRacers = Make("PanelRacers", menu.panelLobby.transform);
        // Six lines, matching the six players MultiplayerConnector allows in a room.
        for (int i = 0; i < 6; i++)
        {
            RacerLineOnlineUI line = Add<RacerLineOnlineUI>("RacerLine" + i, menu.panelRacers.transform);
            line.textName = Text("TextName", line.transform);
            line.textCar = Text("TextCar", line.transform);
            line.imageBlink = Add<Image>("Blink", line.transform);
            line.imageAvatarHelmet = Add<Image>("Helmet", line.transform);
            line.imageAvatarFace = Add<Image>("Face", line.transform);
            line.imageAvatarGoggle = Add<Image>("Goggle", line.transform);
            line.imageAvatarMoustache = Add<Image>("Moustache", line.transform);
        }
        menu.textRaceStarts = Text("TextRaceStarts", menu.panelLobby.transform, "Race starts in");
        menu.textLobbyTimer = Text("TextLobbyTimer", menu.panelLobby.transform);
        menu.textLobbyName = Text("TextLobbyName", menu.panelLobby.transform);
        menu.buttonStartEvent = Add<Button>("ButtonStartEvent", menu.panelLobby.transform, false);
        // The message panel starts hidden; ShowMessage activates it and the OK button hides it
        // again.
        menu.panelMessage = Make("PanelMessage", canvas, false);
        menu.textMessage = Text("TextMessage", menu.panelMessage.transform);
        menu.buttonMessageOk = Add<Button>("ButtonOk", menu.panelMessage.transform);
        root.SetActive(true);
        return menu;
    }
}
