/*
 * Checks the car component in scenes built by hand. MakeCar builds a car with a body and a pilot
 * made of renderers, plus input, AI, PhotonView, audio and CarController components, and runs one
 * frame. Each test then drives the car in one of five ways: the input component, the Photon
 * serialize callback, collision and trigger messages sent with SendMessage, the colour setters, or
 * the AI's EndRace. The tests then check transforms, audio clips, materials and the
 * GameController's finish list, starting each time from the empty world that World resets.
 */
using UnityEngine;
using Xunit;
using static Scene;

public class CarTests : World
{
  /// <summary>
  /// One material instance is put on every renderer of every car built here. The colour test relies
  /// on painting one car leaving the other car's pilot at the default colour.
  /// </summary>
  static readonly Material shared = new Material();

  static CarController MakeCar(int id, bool isPlayer, bool isNetworkCar = false, int ownerId = 0)
  {
    // The car is created inactive (third argument false, matched by SetActive(true) below), so
    // every component and field is in place before the components' start-up code runs.
    GameObject car = Make("Car" + id, null, false);
    GameObject body = Make("CarBody", car.transform);
    // The tests find the pilot parts by these names: Pilot/Body under the car body, with Head,
    // Left_Arm and Right_Arm as children of Body.
    Transform pilot = Make("Body", Make("Pilot", body.transform).transform).transform;
    foreach (Transform part in new[] { body.transform, pilot, Make("Head", pilot).transform, Make("Left_Arm", pilot).transform, Make("Right_Arm", pilot).transform })
      part.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { shared };
    car.AddComponent<IRDSCarControllInput>();
    IRDSCarControllerAI ai = car.AddComponent<IRDSCarControllerAI>();
    ai.IsPlayer = isPlayer;
    ai.isNetworkCar = isNetworkCar;
    // The owner id only matters online. The network sync test gives the remote car owner 2, and
    // every other car keeps 0.
    car.AddComponent<PhotonView>().ownerId = ownerId;
    car.AddComponent<AudioSource>();
    CarController controller = car.AddComponent<CarController>();
    controller.id = id;
    controller.carBody = body;
    car.SetActive(true);
    // One 0.02 s frame lets start-up code run before the test reads isMine or sends input.
    Host.RunFrame(0.02f);
    return controller;
  }

  [Fact]
  public void Driving_OwnershipAndThePilotsLean()
  {
    CarController player = MakeCar(1, true);
    Assert.True(player.isMine);
    Assert.False(MakeCar(2, false).isMine);

    IRDSCarControllInput input = player.GetComponent<IRDSCarControllInput>();
    input.SetCarSpeed(10f);
    input.setSteerInput(1f);
    Host.Run(1f);
    Transform pilot = player.carBody.transform.Find("Pilot").Find("Body");
    // At speed 10 with full right steer, the pilot's body has leaned to 30° around z after one
    // second.
    Assert.Equal(30f, pilot.localEulerAngles.z, 0.5f);
    input.SetCarSpeed(0f);
    input.setSteerInput(-1f);
    Host.Run(1f);
    // At speed 0 the lean holds at 30° even though the steer is reversed.
    Assert.Equal(30f, pilot.localEulerAngles.z, 0.5f);

    UnitySingleton<PlayerDataManager>.instance.playerData.raceType = PlayerData.RaceType.ONLINE;
    PhotonNetwork.ConnectUsingSettings("1");
    // Time is run between connecting and creating the room so that the connection has finished
    // first.
    Host.Run(0.1f);
    PhotonNetwork.CreateRoom(null, new RoomOptions(), null);
    Host.Run(0.1f);
    // In an online race with a room, ownership no longer follows IsPlayer, because both cars keep
    // owner id 0. The non-player car 1 reports mine, and the player car 2 does not.
    Assert.True(MakeCar(1, false).isMine);
    Assert.False(MakeCar(2, true).isMine);
  }

  [Fact]
  public void NetworkSync_SendsAndEasesTowardTheReceivedPose()
  {
    CarController owner = MakeCar(1, true);
    owner.GetComponent<IRDSCarControllInput>().SetCarSpeed(7f);
    owner.GetComponent<IRDSCarControllInput>().setSteerInput(0.5f);
    owner.transform.position = new Vector3(1f, 2f, 3f);
    owner.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
    PhotonStream sent = new PhotonStream(true, null);
    owner.OnPhotonSerializeView(sent, new PhotonMessageInfo());
    object[] data = sent.ToArray();
    // The owner writes its speed and steer as the first two stream values, in that order.
    Assert.Equal(new object[] { 7f, 0.5f }, new[] { data[0], data[1] });

    CarController remote = MakeCar(2, false, true, 2);
    remote.OnPhotonSerializeView(new PhotonStream(false, data), new PhotonMessageInfo());
    // The remote car's input takes a fifth of each received value: 7 × 0.2 = 1.4 and 0.5 × 0.2 =
    // 0.1.
    Assert.Equal(1.4f, remote.GetComponent<IRDSCarControllInput>().GetCarSpeed(), 0.01f);
    Assert.Equal(0.1f, remote.GetComponent<IRDSCarControllInput>().GetSteerInput(), 0.01f);

    Host.Run(0.5f);
    float gap = Vector3.Distance(remote.transform.position, owner.transform.position);
    // After 0.5 s the remote car has only part-way reached the owner's pose, and it is still 30°
    // to 89° off the owner's 90° yaw.
    Assert.InRange(gap, 1f, 3.5f);
    Assert.InRange(Quaternion.Angle(remote.transform.rotation, owner.transform.rotation), 30f, 89f);
    Host.Run(10f);
    // After 10 s the remote car settles between 0.09 and 0.1 units from the owner, with the
    // rotation matched to within 0.1°.
    Assert.InRange(Vector3.Distance(remote.transform.position, owner.transform.position), 0.09f, 0.1f);
    Assert.InRange(Quaternion.Angle(remote.transform.rotation, owner.transform.rotation), 0f, 0.1f);
  }

  [Fact]
  public void Collisions_PlayTheirSoundAndShakeTheGauges()
  {
    GameObject ui = Make("Interface", null, false);
    Transform gauges = Make("Gauges", ui.transform).transform;
    ui.AddComponent<InterfaceController>().panelGauges = gauges;
    ui.SetActive(true);
    GameObject wall = Make("Wall");
    wall.AddComponent<Collidable>().sfx = "wall_hit";
    GameObject brick = Make("Brick", wall.transform);
    CarController mine = MakeCar(1, true), other = MakeCar(2, false);
    // This builds a collision whose relative velocity along x is the given speed, with the
    // target's transform and one contact point, and delivers it as Unity would.
    System.Action<CarController, GameObject, float> hit = (car, target, speed) => car.gameObject.SendMessage("OnCollisionEnter",
      new Collision { relativeVelocity = new Vector3(speed, 0f, 0f), transform = target.transform, contacts = new ContactPoint[1] });

    hit(other, brick, 6f);
    // The brick has no Collidable of its own, so the sound comes from its parent wall's Collidable
    // and plays on the wall's AudioSource.
    Assert.Equal("wall_hit", wall.GetComponent<AudioSource>().clip.name);
    Host.RunFrame(0.02f);
    // A hit by the non-player car leaves the gauges still.
    Assert.Equal(0f, gauges.localPosition.magnitude);

    hit(mine, Make("Rock"), 6f);
    // A target without Collidable plays the car's own CarHit clip.
    Assert.Equal("CarHit", mine.GetComponent<AudioSource>().clip.name);
    Host.RunFrame(0.02f);
    // The player's hit shakes the gauges, and they are back at rest within 0.4 s.
    Assert.NotEqual(0f, gauges.localPosition.magnitude);
    Host.Run(0.4f);
    Assert.Equal(0f, gauges.localPosition.magnitude);

    // Clearing the clip lets the next assertion see that no sound was started.
    wall.GetComponent<AudioSource>().clip = null;
    // At speed 4 the wall sound is not played, although it was at speed 6.
    hit(mine, brick, 4f);
    Assert.Null(wall.GetComponent<AudioSource>().clip);

    mine.gameObject.SendMessage("OnTriggerEnter", brick.AddComponent<Collider>());
    // A trigger with a Collidable's child plays that sound on the car's own AudioSource.
    Assert.Equal("wall_hit", mine.GetComponent<AudioSource>().clip.name);
  }

  [Fact]
  public void Colours_PaintThePilotAndTheCar()
  {
    ConfigurationController configuration = Make("Configuration").AddComponent<ConfigurationController>();
    configuration.avatarHelmets.Add(new ConfigurationController.AvatarHelmetConfiguration { id = 2, externalColor = Color.white, internalColor = new Color(1f, 0f, 0f) });
    configuration.colors.Add(new ConfigurationController.ColorConfiguration { id = 3, color = new Color(0f, 0f, 1f) });
    CarController car = MakeCar(1, true), other = MakeCar(2, false);

    car.SetPilotColor(2);
    car.SetCarColor(3);

    Transform pilot = car.carBody.transform.Find("Pilot").Find("Body");
    foreach (Transform part in new[] { pilot, pilot.Find("Head"), pilot.Find("Left_Arm"), pilot.Find("Right_Arm") })
    {
      // The helmet's external colour goes to _Color and its internal colour to _DecalColor, on all
      // four pilot parts.
      Assert.Equal(Color.white, part.GetComponent<MeshRenderer>().materials[0].GetColor("_Color"));
      Assert.Equal(new Color(1f, 0f, 0f), part.GetComponent<MeshRenderer>().materials[0].GetColor("_DecalColor"));
    }
    Assert.Equal(new Color(0f, 0f, 1f), car.carBody.GetComponent<MeshRenderer>().materials[0].color);
    // The other car's pilot still reads the default colour, so painting one car does not reach
    // another.
    Assert.Equal(default(Color), other.carBody.transform.Find("Pilot").Find("Body").GetComponent<MeshRenderer>().materials[0].color);
  }

  [Fact]
  public void RaceEnd_ReachesTheGameControllerInOrder()
  {
    GameController game = Make("Game").AddComponent<GameController>();
    CarController first = MakeCar(1, true), second = MakeCar(2, false);

    second.GetComponent<IRDSCarControllerAI>().EndRace();
    first.GetComponent<IRDSCarControllerAI>().EndRace();

    // Cars are recorded in the order EndRace is called, not in id order.
    Assert.Equal(new[] { 2, 1 }, game.finishedCarIds);
  }
}
