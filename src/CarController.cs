/*
 * Links one car's racing input and AI components, Photon sync, pilot visuals and impact audio.
 * Non-network cars read speed and steer from the input component each physics step. Remote cars
 * not owned here ease their transform toward the last received pose. OnPhotonSerializeView sends
 * or receives speed, steer, position and rotation in that fixed order. In all cases the pilot
 * leans with steer. Collisions look up the hierarchy for a Collidable to choose a sound, and race
 * end reports this car's id to the game controller.
 */
using UnityEngine;

public class CarController : MonoBehaviour, IPunObservable
{
  #region Constants
  const float SPEED_SMOOTH = 2f;
  const float ROTATION_SMOOTH = 2f;
  #endregion

  #region Public properties
  public int id;
  public GameObject carBody;
  /// <summary>
  /// Set in Start; it decides whether impacts shake this player's gauges.
  /// </summary>
  public bool isMine;
  #endregion

  #region Private properties
  Transform pilotBody;
  Transform pilotHead;
  Transform[] arms;
  AudioSource audioSource;
  /// <summary>
  /// Used both to read local driving values and to apply values received over the network.
  /// </summary>
  IRDSCarControllInput irdsCarControllInput;
  IRDSCarControllerAI irdsCarControllerAI;

  float speed;
  float steer;

  /// <summary>
  /// Target pose received from the owner; FixedUpdate smooths toward it.
  /// </summary>
  Vector3 position;
  Quaternion rotation;

  PhotonView photonView;
  #endregion

  #region Methods

  #region Unity Lifecycle
  void Awake()
  {
    irdsCarControllInput = GetComponent<IRDSCarControllInput>();

    // The pilot must sit at carBody/Pilot/Body, with Head, Left_Arm and Right_Arm as children of
    // Body.
    pilotBody = carBody.transform.Find("Pilot").Find("Body");
    pilotHead = pilotBody.Find("Head");
    arms = new Transform[2];
    arms[0] = pilotBody.Find("Left_Arm");
    arms[1] = pilotBody.Find("Right_Arm");

    audioSource = GetComponent<AudioSource>();

    irdsCarControllerAI = GetComponent<IRDSCarControllerAI>();
    irdsCarControllerAI.onRaceEnd += OnRaceEnd;

    photonView = GetComponent<PhotonView>();
  }

  void Start()
  {
    // Offline, the car is this player's when the AI marks it as the player. Online, it is this
    // player's only when id equals the local Photon player ID.
    isMine = irdsCarControllerAI.IsPlayer;

    if (UnitySingleton<PlayerDataManager>.instance.playerData.raceType == PlayerData.RaceType.ONLINE)
      isMine = (id == PhotonNetwork.player.ID);
  }

  void FixedUpdate()
  {
    if (!irdsCarControllerAI.isNetworkCar)
    {
      speed = irdsCarControllInput.GetCarSpeed();
      steer = irdsCarControllInput.GetSteerInput();
    }
    else
    {
      // Only cars owned by another client are moved toward the received pose.
      if (!photonView.isMine)
      {
        //Listen to the network position and rotation and apply it on the local car

        if (Vector3.Distance(transform.position, position) > 0.1f)
        {
          // Each step closes deltaTime×2 of the gap; at a 0.02 s step that is 4 %. The 0.1
          // threshold stops endless tiny moves.
          transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * SPEED_SMOOTH);
        }

        if (Quaternion.Angle(transform.rotation, rotation) > 0.1f)
        {
          transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime * ROTATION_SMOOTH);
        }
      }
    }

    // The pilot leans toward steer×30 degrees, so full steer of 1 gives 30. The rate grows with
    // speed clamped to 0–10, so a stopped car does not lean. LerpAngle handles the 0–360 wrap of
    // localEulerAngles.
    float pilotBodyRotationZ = Mathf.LerpAngle(pilotBody.localEulerAngles.z, steer * 30, Time.deltaTime * Mathf.Clamp(speed, 0, 10));
    pilotBody.localEulerAngles = new Vector3(0, 0, pilotBodyRotationZ);
  }

  void OnCollisionEnter(Collision col)
  {
    // Only impacts with a relative speed above 5 make a sound.
    if (col.relativeVelocity.magnitude > 5)
    {
      Collidable collider = null;
      Transform current = col.transform;
      // Climbs from the hit object toward the root until a Collidable is found or no parent is
      // left.
      while (collider == null)
      {
        collider = current.GetComponent<Collidable>();
        if (collider || current.parent == null)
          break;
        current = current.parent;
      }

      // A Collidable with a sound plays it; otherwise a clip from the "CarHit" group plays on this
      // car's root.
      if (collider && !string.IsNullOrEmpty(collider.sfx))
        collider.Play(col.contacts[0].point);
      else
      {
        AudioClip audioClip = SoundManager.LoadFromGroup("CarHit");
        SoundManager.PlaySFX(transform.root.gameObject, audioClip);
      }

      //Shake Canvas for physical response
      if (isMine)
        InterfaceController.instance.ShakeGauges();
    }
  }

  /// <summary>
  /// Same lookup as for collisions, but with no speed threshold and no fallback, and the sound
  /// plays on this car's own AudioSource.
  /// </summary>
  void OnTriggerEnter(Collider col)
  {
    Collidable collider = null;
    Transform current = col.transform;
    while (collider == null)
    {
      collider = current.GetComponent<Collidable>();
      if (collider || current.parent == null)
        break;
      current = current.parent;
    }

    if (collider && !string.IsNullOrEmpty(collider.sfx))
      SoundManager.PlaySFX(audioSource, collider.sfx);
  }
  #endregion

  /// <summary>
  /// Puts the helmet's external colour in _Color and its internal colour in _DecalColor on the
  /// first material of the body, head and both arms. Renderer.materials returns per-renderer
  /// copies, so only this car changes.
  /// </summary>
  public void SetPilotColor(int helmetId)
  {
    ConfigurationController.AvatarHelmetConfiguration helmetConfiguration = UnitySingleton<ConfigurationController>.instance.GetAvatarHelmetById(helmetId);

    Material bodyMaterial = pilotBody.GetComponent<MeshRenderer>().materials[0];
    bodyMaterial.SetColor("_Color", helmetConfiguration.externalColor);
    bodyMaterial.SetColor("_DecalColor", helmetConfiguration.internalColor);

    Material headMaterial = pilotHead.GetComponent<MeshRenderer>().materials[0];
    headMaterial.SetColor("_Color", helmetConfiguration.externalColor);
    headMaterial.SetColor("_DecalColor", helmetConfiguration.internalColor);

    foreach (Transform currentArm in arms)
    {
      Material armMaterial = currentArm.GetComponent<MeshRenderer>().materials[0];
      armMaterial.SetColor("_Color", helmetConfiguration.externalColor);
      armMaterial.SetColor("_DecalColor", helmetConfiguration.internalColor);
    }
  }

  public void SetCarColor(int carColorId)
  {
    ConfigurationController.ColorConfiguration carColor = UnitySingleton<ConfigurationController>.instance.GetColorById(carColorId);
    Material meshMaterial = carBody.GetComponent<MeshRenderer>().materials[0];
    meshMaterial.color = carColor.color;
  }

  #region Photon functions
  /// <summary>
  /// The writer sends speed, steer, position and rotation, and the reader receives them in that
  /// same order; changing one side breaks the casts.
  /// </summary>
  public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    if (stream.isWriting)
    {
      //We own this player: send the others our data
      speed = irdsCarControllInput.GetCarSpeed();
      steer = irdsCarControllInput.GetSteerInput();

      position = transform.position;
      rotation = transform.rotation;

      stream.SendNext(speed);
      stream.SendNext(steer);
      stream.SendNext(transform.position);
      stream.SendNext(transform.rotation);
    }
    else
    {
      //Network player, receive data
      speed = Mathf.Lerp(speed, (float)stream.ReceiveNext(), Time.deltaTime * 10f);
      // Speed and steer ease toward the received values at deltaTime×10 instead of snapping, while
      // the pose is stored as is and smoothed in FixedUpdate.
      steer = Mathf.Lerp(steer, (float)stream.ReceiveNext(), Time.deltaTime * 10f);
      position = (Vector3)stream.ReceiveNext();
      rotation = (Quaternion)stream.ReceiveNext();

      // Pushing the values into the input component makes the remote car's controller drive with
      // them.
      irdsCarControllInput.SetCarSpeed(speed);
      irdsCarControllInput.setSteerInput(steer);
    }
  }
  #endregion

  void OnRaceEnd()
  {
    GameController.instance.OnRaceEnd(id, irdsCarControllerAI);
  }
  #endregion
}
