using TMPro;
using UnityEngine.UI;

/// <summary>
/// The button of one online event, with its poster and its open-room text.
/// </summary>
public class OnlineEventUI : Button
{
    public int id;
    public Image imagePoster;
    public TextMeshProUGUI textRoomCount;
    public TextMeshProUGUI textStartEvent;
}
