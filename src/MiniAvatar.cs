/*
 * Fills four UI images with the player's chosen helmet, goggle, moustache and face sprites, looked
 * up by id through the configuration controller. Awake stores the component in a static field, and
 * UpdateValues runs once in Start and can be called again to refresh the images.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniAvatar : MonoBehaviour
{

    [Header("Images")]
    public Image imageAvatarHelmet;
    public Image imageAvatarGoggle;
    public Image imageAvatarMoustache;
    public Image imageAvatarFace;

    /// <summary>
    /// Each Awake overwrites this, so it holds the last instance awakened.
    /// </summary>
    public static MiniAvatar instance;

    public PlayerData playerData { get { return UnitySingleton<PlayerDataManager>.instance.playerData; } }

    void Awake()
    {
        instance = this;
    }

	// Use this for initialization
	void Start ()
	{
        UpdateValues();
	}

    public void UpdateValues()
    {
        imageAvatarHelmet.sprite = UnitySingleton<ConfigurationController>.instance.GetAvatarHelmetById(playerData.avatarHelmetId).sprite;
        imageAvatarGoggle.sprite = UnitySingleton<ConfigurationController>.instance.GetAvatarGoggleById(playerData.avatarGoggleId).sprite;
        imageAvatarMoustache.sprite = UnitySingleton<ConfigurationController>.instance.GetAvatarMoustacheById(playerData.avatarMoustacheId).sprite;
        imageAvatarFace.sprite = UnitySingleton<ConfigurationController>.instance.GetAvatarFaceById(playerData.avatarFaceId).sprite;
    }
}
