/*
 * Holds the game's data tables (cars, colors, avatar parts, online events and races) as lists
 * filled in the inspector, or by Scene.BuildGame in the example. Callers find entries by id.
 * Entries link to each other only through ids, such as an event's raceId. Its instance comes from
 * UnitySingleton, so the ConfigurationController found in the scene serves every caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's configuration, set in the inspector. Each GetXById gives the entry with that id, or null.
/// </summary>
public class ConfigurationController : UnitySingleton<ConfigurationController>
{
    /// <summary>
    /// Used both by cars and by online events, which carry a classType alongside isClassRestricted.
    /// </summary>
    public enum ClassType
    {
        A,
        SPECIAL
    }

    [Serializable]
    public class CarConfiguration
    {
        public int id;
        public string carName;
        public ClassType classType;
    }

    [Serializable]
    public class ColorConfiguration
    {
        public int id;
        public Color color;
    }

    [Serializable]
    public class AvatarPartConfiguration
    {
        public int id;
        public Sprite sprite;
    }

    /// <summary>
    /// Only helmets carry colors beyond the sprite: an external one and an internal one.
    /// </summary>
    [Serializable]
    public class AvatarHelmetConfiguration : AvatarPartConfiguration
    {
        public Color externalColor;
        public Color internalColor;
    }

    [Serializable]
    public class AvatarGoggleConfiguration : AvatarPartConfiguration { }

    [Serializable]
    public class AvatarMoustacheConfiguration : AvatarPartConfiguration { }

    [Serializable]
    public class AvatarFaceConfiguration : AvatarPartConfiguration { }

    [Serializable]
    public class OnlineEventConfiguration
    {
        public int id;
        public string onlineEventName;
        public Sprite posterImage;
        /// <summary>
        /// In the example data this is true for every event except id 1.
        /// </summary>
        public bool isClassRestricted;
        public ClassType classType;
        /// <summary>
        /// This is an id looked up with GetRaceConfigurationById, not an index into races.
        /// </summary>
        public int raceId;
    }

    [Serializable]
    public class RaceConfiguration
    {
        public int id;
        public string sceneName;
    }

    /// <summary>
    /// The lists start empty rather than null, so lookups work before any data is added.
    /// </summary>
    public List<CarConfiguration> cars = new List<CarConfiguration>();
    public List<ColorConfiguration> colors = new List<ColorConfiguration>();
    public List<AvatarHelmetConfiguration> avatarHelmets = new List<AvatarHelmetConfiguration>();
    public List<AvatarGoggleConfiguration> avatarGoggles = new List<AvatarGoggleConfiguration>();
    public List<AvatarMoustacheConfiguration> avatarMoustaches = new List<AvatarMoustacheConfiguration>();
    public List<AvatarFaceConfiguration> avatarFaces = new List<AvatarFaceConfiguration>();
    public List<OnlineEventConfiguration> onlineEvents = new List<OnlineEventConfiguration>();
    public List<RaceConfiguration> races = new List<RaceConfiguration>();

    /// <summary>
    /// List.Find returns the first match, so with duplicate ids the earlier entry wins. An unknown
    /// id gives null: with cars 1 and 2, GetCarById(3) returns null.
    /// </summary>
    public CarConfiguration GetCarById(int id) { return cars.Find(c => c.id == id); }
    public ColorConfiguration GetColorById(int id) { return colors.Find(c => c.id == id); }
    public AvatarHelmetConfiguration GetAvatarHelmetById(int id) { return avatarHelmets.Find(c => c.id == id); }
    public AvatarGoggleConfiguration GetAvatarGoggleById(int id) { return avatarGoggles.Find(c => c.id == id); }
    public AvatarMoustacheConfiguration GetAvatarMoustacheById(int id) { return avatarMoustaches.Find(c => c.id == id); }
    public AvatarFaceConfiguration GetAvatarFaceById(int id) { return avatarFaces.Find(c => c.id == id); }
    public OnlineEventConfiguration GetOnlineEventConfigurationById(int id) { return onlineEvents.Find(c => c.id == id); }
    public RaceConfiguration GetRaceConfigurationById(int id) { return races.Find(c => c.id == id); }
}
