/*
 * Checks two scenery components in the empty world. ObjectFall turns a kinematic body dynamic on a
 * collision, and CarIndicator spins, fades and then hides its object.
 */
using UnityEngine;
using Xunit;
using static Scene;

public class SceneryTests : World
{
  [Fact]
  public void ObjectFall_HitBodyStopsBeingKinematic()
  {
    GameObject barrel = Make("Barrel");
    barrel.AddComponent<ObjectFall>();
    // Adding ObjectFall alone gives the object the Rigidbody fetched here.
    Rigidbody body = barrel.GetComponent<Rigidbody>();
    body.isKinematic = true;

    barrel.SendMessage("OnCollisionEnter", new Collision());

    Assert.False(body.isKinematic);
  }

  [Fact]
  public void CarIndicator_SpinsEndlesslyFadesAndHides()
  {
    GameObject indicator = Make("Indicator");
    SpriteRenderer sprite = indicator.AddComponent<SpriteRenderer>();
    indicator.AddComponent<CarIndicator>();

    Host.Run(2.5f);
    Assert.Equal(270f, indicator.transform.localEulerAngles.z, 0.5f);

    Host.Run(5f);
    Assert.Equal(90f, indicator.transform.localEulerAngles.z, 0.5f);
    // By 7.5 s the sprite is part-way faded but still shown, and by 8.1 s the object is hidden.
    Assert.InRange(sprite.color.a, 0.1f, 0.9f);
    Assert.True(indicator.activeSelf);

    Host.Run(0.6f);
    Assert.False(indicator.activeSelf);
  }
}
