using UnityEngine;

/// <summary>
/// The room's shared calls: the master counts the lobby down for every client and starts the race.
/// It lives across scenes.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class RPCManager : MonoBehaviour
{
    public delegate void OnCountdown(float timer, bool isCounting);

    public static event OnCountdown onCountdown;
    public static RPCManager instance;

    public bool countdownStarted;

    private PhotonView photonView;
    private float timer;
    private bool isCounting;

    void Awake()
    {
        instance = this;
        photonView = GetComponent<PhotonView>();
        DontDestroyOnLoad(gameObject);
    }

    public void StartCountdown(float seconds, bool isCounting)
    {
        timer = seconds;
        this.isCounting = isCounting;
        countdownStarted = true;
    }

    public void StopCountDown()
    {
        countdownStarted = false;
    }

    public void StartRaceLobby()
    {
        photonView.RPC("StartRace", PhotonTargets.All);
    }

    /// <summary>
    /// Only the master counts; every frame it sends the time left to the room.
    /// </summary>
    void Update()
    {
        if (!countdownStarted || !photonView.isMine)
            return;

        timer = Mathf.Max(timer - Time.deltaTime, 0f);
        photonView.RPC("Countdown", PhotonTargets.All, timer, isCounting);
    }

    [PunRPC]
    void Countdown(float timer, bool isCounting)
    {
        if (onCountdown != null)
            onCountdown(timer, isCounting);
    }

    [PunRPC]
    void StartRace()
    {
        OnlineMenuController.instance.StartRace();
    }
}
