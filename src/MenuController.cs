using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base of the menus: the buttons are set up on Awake, the remembered selection comes back when
/// nothing is selected, and a message panel shows text until its OK button closes it.
/// </summary>
public class MenuController : MonoBehaviour
{
    [Header("Message")]
    public GameObject panelMessage;
    public TextMeshProUGUI textMessage;
    public Button buttonMessageOk;

    private GameObject selectOnMessageClose;

    public PlayerData playerData { get { return UnitySingleton<PlayerDataManager>.instance.playerData; } }

    protected virtual void Awake()
    {
        InitializeButtons();
    }

    protected virtual void InitializeButtons()
    {
        buttonMessageOk.onClick.AddListener(() =>
        {
            panelMessage.SetActive(false);
            EventSystem.current.SetSelectedGameObject(selectOnMessageClose);
        });
    }

    protected virtual void Update()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }
    }

    protected bool IsCancelPressed()
    {
        return Input.GetButtonDown("Cancel");
    }

    /// <summary>
    /// The OK button takes the focus; closing the message selects selectOnClose.
    /// </summary>
    protected void ShowMessage(string message, GameObject selectOnClose)
    {
        textMessage.text = message;
        selectOnMessageClose = selectOnClose;
        panelMessage.SetActive(true);
        EventSystem.current.SetSelectedGameObject(buttonMessageOk.gameObject);
    }
}
