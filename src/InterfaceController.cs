/*
 * Shakes the race's gauges panel. Awake records the panel's resting local position, and then a
 * coroutine offsets the panel each frame by a random amount of up to ±10 units on x and y for 0.3
 * seconds before putting it back.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The race's interface. ShakeGauges gives the gauges panel a short shake for a hard hit.
/// </summary>
public class InterfaceController : MonoBehaviour
{
  #region Constants
  const float SHAKE_TIME = 0.3f;
  const float SHAKE_STRENGTH = 10f;
  #endregion

  #region Public properties
  public static InterfaceController instance;
  public Transform panelGauges;
  #endregion

  #region Private properties
  Vector3 gaugesPosition;
  #endregion

  #region Unity lifecycle
  void Awake()
  {
    instance = this;
    gaugesPosition = panelGauges.localPosition;
  }
  #endregion

  #region Methods
  public void ShakeGauges()
  {
    // Stopping by name first keeps only one shake running, so a second hit restarts the 0.3
    // seconds instead of stacking offsets.
    StopCoroutine("ShakeGaugesCR");
    StartCoroutine("ShakeGaugesCR");
  }

  IEnumerator ShakeGaugesCR()
  {
    for (float time = 0; time < SHAKE_TIME; time += Time.deltaTime)
    {
      panelGauges.localPosition = gaugesPosition + new Vector3(Random.Range(-SHAKE_STRENGTH, SHAKE_STRENGTH), Random.Range(-SHAKE_STRENGTH, SHAKE_STRENGTH), 0);
      yield return null;
    }
    panelGauges.localPosition = gaugesPosition;
  }
  #endregion
}
