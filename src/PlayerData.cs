using System;
using System.Collections.Generic;

/// <summary>
/// The player's saved choices. A new player has the first avatar parts and the first car.
/// </summary>
[Serializable]
public class PlayerData
{
    public enum RaceType
    {
        SINGLE_RACE,
        ONLINE
    }

    [Serializable]
    public class CarProfile
    {
        public int id;
        public int colorId = 1;
        public int upgradeLevel;
    }

    public string playerName;
    public RaceType raceType = RaceType.SINGLE_RACE;
    public int avatarHelmetId = 1;
    public int avatarGoggleId = 1;
    public int avatarMoustacheId = 1;
    public int avatarFaceId = 1;
    public int selectedCarId = 1;
    public int lastOnlineEventId;
    public List<CarProfile> cars = new List<CarProfile> { new CarProfile { id = 1 } };

    public CarProfile GetCarById(int id)
    {
        return cars.Find(car => car.id == id);
    }
}
