/*
 * Holds the text and avatar image references for one racer line in the lobby; SetActive shows or
 * hides the line's whole object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player's line in the online lobby.
/// </summary>
public class RacerLineOnlineUI : MonoBehaviour
{
    public TextMeshProUGUI textName;
    public TextMeshProUGUI textCar;
    public Image imageBlink;
    public Image imageAvatarHelmet;
    public Image imageAvatarFace;
    public Image imageAvatarGoggle;
    public Image imageAvatarMoustache;

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }
}
