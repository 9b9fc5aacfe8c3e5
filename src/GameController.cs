using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The race's rules. Cars report here when IRDS ends their race, in finishing order.
/// </summary>
public class GameController : MonoBehaviour
{
  #region Public properties
  public static GameController instance;
  public List<int> finishedCarIds = new List<int>();
  #endregion

  #region Unity lifecycle
  void Awake()
  {
    instance = this;
  }
  #endregion

  #region Methods
  public void OnRaceEnd(int carId, IRDSCarControllerAI ai)
  {
    finishedCarIds.Add(carId);
  }
  #endregion
}
