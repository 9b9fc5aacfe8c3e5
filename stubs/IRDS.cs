// Stand-in for IRDS, the car AI and driving asset: the input keeps the car's speed and steer, and the
// AI says whose car it is and raises onRaceEnd when the host ends that car's race.
using UnityEngine;

public class IRDSCarControllInput : MonoBehaviour
{
  float speed;
  float steer;

  public float GetCarSpeed() { return speed; }
  public float GetSteerInput() { return steer; }
  public void SetCarSpeed(float carSpeed) { speed = carSpeed; }
  public void setSteerInput(float steerInput) { steer = steerInput; }
}

public class IRDSCarControllerAI : MonoBehaviour
{
  public delegate void OnRaceEnd();

  public bool IsPlayer;
  public bool isNetworkCar;
  public event OnRaceEnd onRaceEnd;

  /// <summary>The car crossed the line for the last time.</summary>
  public void EndRace()
  {
    if (onRaceEnd != null)
      onRaceEnd();
  }
}
