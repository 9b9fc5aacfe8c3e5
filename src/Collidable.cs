/*
 * Marks an object as an impact sound source; CarController finds it up the hierarchy, and Play
 * sounds sfx from this object.
 */
using UnityEngine;

public class Collidable : MonoBehaviour
{
  #region Public Properties
  public GameObject collisionFx;
  public string sfx;
  #endregion

  #region Private Properties
  AudioSource audioSource;
  #endregion

  #region Methods
  #region Unity Lifecycle
  void Awake()
  {
  }

  #endregion

  public void Play(Vector3 sfxPosition)
  {
    SoundManager.PlaySFX(gameObject, sfx);
  }
  #endregion
}
