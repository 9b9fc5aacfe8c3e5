using System.IO;
using UnityEngine;

/// <summary>
/// Loads the player's save when it starts, or begins a new one, and writes it on Save.
/// </summary>
public class PlayerDataManager : UnitySingleton<PlayerDataManager>
{
    const string FILE_NAME = "playerData.json";

    public PlayerData playerData;

    static string SavePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }

    void Awake()
    {
        playerData = File.Exists(SavePath) ? JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath)) : new PlayerData();
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, JsonUtility.ToJson(instance.playerData));
    }
}
