/*
 * Checks menu widgets built by hand in the empty world. These are GlowButton's indicator pulsing
 * on unscaled time while selected, MiniAvatar filling its images from saved avatar ids, and
 * ArchibaldBehaviour. For ArchibaldBehaviour the tests cover the face intro, the typewriter text,
 * skipping, blinking and eyebrows. MakeArchibald wires every field the character uses and sets the
 * player name that fills the text's {0}. It also hooks onFinishTypewriter, so a test can see how
 * often typing finished and what text was showing each time.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class MenuTests : World
{
  /// <summary>
  /// Compares only r, g and b, each within 0.02, so alpha is ignored and small rounding from byte
  /// colours does not fail the test.
  /// </summary>
  static void AssertColor(Color expected, Color actual)
  {
    Assert.Equal(expected.r, actual.r, 0.02f);
    Assert.Equal(expected.g, actual.g, 0.02f);
    Assert.Equal(expected.b, actual.b, 0.02f);
  }

  [Fact]
  public void GlowButton_GlowsWhileSelectedOnUnscaledTime()
  {
    EventSystem eventSystem = Make("EventSystem").AddComponent<EventSystem>();
    GameObject button = Make("Button", null, false);
    Image indicator = Make("Indicator", button.transform).AddComponent<Image>();
    GlowButton glow = button.AddComponent<GlowButton>();
    glow.imageIndicator = indicator;
    button.SetActive(true);
    // ConvertColor takes 0–255 channels, so this is roughly (0.84, 0.84, 0.73).
    Color highlighted = GlowButton.ConvertColor(215, 215, 185, 255);
    Assert.False(indicator.enabled);

    eventSystem.SetSelectedGameObject(button);
    // Selecting the button enables the indicator at once, starting from the highlighted colour.
    Assert.True(indicator.enabled);
    AssertColor(highlighted, indicator.color);

    // Time is stopped, so any further change below proves the glow runs on unscaled time.
    Time.timeScale = 0f;
    Host.Run(0.74f);
    // The glow reaches white at 0.74 s and is back at the highlighted colour by 1.49 s.
    AssertColor(Color.white, indicator.color);
    Host.Run(0.75f);
    AssertColor(highlighted, indicator.color);

    glow.OnSubmit(null);
    Host.Run(0.4f);
    // After a submit the indicator shows white 0.4 s later.
    AssertColor(Color.white, indicator.color);

    eventSystem.SetSelectedGameObject(null);
    Assert.False(indicator.enabled);
    // Deselecting hides the indicator and leaves it black.
    AssertColor(Color.black, indicator.color);

    glow.OnPointerEnter(null);
    // Pointer enter selects the button as well as playing the highlight sound on
    // SoundManager.Source2D.
    Assert.Same(button, eventSystem.currentSelectedGameObject);
    Assert.Equal("menu_highlight", SoundManager.Source2D.clip.name);
    // The clip is cleared so that the assertion after OnMove can only pass if OnMove played the
    // sound itself.
    SoundManager.Source2D.clip = null;
    glow.OnMove(null);
    Assert.Equal("menu_highlight", SoundManager.Source2D.clip.name);
  }

  [Fact]
  public void MiniAvatar_ShowsTheSavedChoices()
  {
    ConfigurationController configuration = Make("Configuration").AddComponent<ConfigurationController>();
    for (int id = 1; id <= 2; id++)
    {
      configuration.avatarHelmets.Add(new ConfigurationController.AvatarHelmetConfiguration { id = id, sprite = MakeSprite("helmet" + id) });
      configuration.avatarGoggles.Add(new ConfigurationController.AvatarGoggleConfiguration { id = id, sprite = MakeSprite("goggle" + id) });
      configuration.avatarMoustaches.Add(new ConfigurationController.AvatarMoustacheConfiguration { id = id, sprite = MakeSprite("moustache" + id) });
      configuration.avatarFaces.Add(new ConfigurationController.AvatarFaceConfiguration { id = id, sprite = MakeSprite("face" + id) });
    }
    PlayerData playerData = UnitySingleton<PlayerDataManager>.instance.playerData;
    // Only the goggle id is changed, so the other images show the id 1 sprites.
    playerData.avatarGoggleId = 2;
    GameObject avatarObject = Make("MiniAvatar", null, false);
    MiniAvatar avatar = avatarObject.AddComponent<MiniAvatar>();
    avatar.imageAvatarHelmet = avatarObject.AddComponent<Image>();
    avatar.imageAvatarGoggle = avatarObject.AddComponent<Image>();
    avatar.imageAvatarMoustache = avatarObject.AddComponent<Image>();
    avatar.imageAvatarFace = avatarObject.AddComponent<Image>();
    avatarObject.SetActive(true);

    Host.RunFrame(0.02f);
    Assert.Equal("helmet1", avatar.imageAvatarHelmet.sprite.name);
    Assert.Equal("goggle2", avatar.imageAvatarGoggle.sprite.name);
    Assert.Equal("moustache1", avatar.imageAvatarMoustache.sprite.name);

    playerData.avatarFaceId = 2;
    // UpdateValues re-reads player data after start-up, which is how the new face id reaches the
    // image.
    avatar.UpdateValues();
    Assert.Equal("face2", avatar.imageAvatarFace.sprite.name);
  }

  /// <summary>
  /// Returns the character after one frame, with its text already emptied. The out list gets one
  /// entry each time typing finishes.
  /// </summary>
  ArchibaldBehaviour MakeArchibald(out List<string> finished)
  {
    UnitySingleton<PlayerDataManager>.instance.playerData.playerName = "Ada";
    GameObject root = Make("Archibald", null, false);
    ArchibaldBehaviour archibald = root.AddComponent<ArchibaldBehaviour>();
    archibald.eyesOpen = Make("EyesOpen", root.transform);
    // Closed eyes and the open mouth start inactive, while their counterparts start active.
    archibald.eyesClose = Make("EyesClose", root.transform, false);
    archibald.eyebrowLeft = Make("EyebrowLeft", root.transform);
    archibald.eyebrowRight = Make("EyebrowRight", root.transform);
    archibald.mouthOpen = Make("MouthOpen", root.transform, false);
    archibald.mouthClose = Make("MouthClose", root.transform);
    archibald.textChat = Make("Text", root.transform).AddComponent<TextMeshProUGUI>();
    // The name set above fills {0}, so the finished text is "Hello Ada, let's race!".
    archibald.textChat.text = "Hello {0}, let's race!";
    archibald.archibaldFace = Make("Face", root.transform).transform;
    archibald.archibaldFace.gameObject.AddComponent<Image>();
    archibald.textLine = Make("Line", root.transform).transform;
    List<string> calls = new List<string>();
    // The callback records the text as it stands when typing ends.
    archibald.onFinishTypewriter = () => calls.Add(archibald.textChat.text);
    finished = calls;
    root.SetActive(true);
    Host.RunFrame(0.02f);
    return archibald;
  }

  [Fact]
  public void Archibald_TypesTheTextAfterHisFaceAppears()
  {
    List<string> finished;
    ArchibaldBehaviour archibald = MakeArchibald(out finished);
    Assert.Equal(string.Empty, archibald.textChat.text);

    archibald.StartTypewriter();
    Image face = archibald.archibaldFace.GetComponent<Image>();
    // The face's image is fully transparent as soon as the intro starts.
    Assert.Equal(0f, face.color.a);
    Host.Run(0.3f);
    Assert.InRange(archibald.archibaldFace.localScale.x, 0.001f, 0.2f);
    // At 0.3 s the face is still small and the text line has not grown.
    Assert.Equal(0f, archibald.textLine.localScale.x);

    Host.Run(0.22f);
    // By 0.52 s the face is full size and opaque, and the text line is full width.
    Assert.Equal(1f, archibald.archibaldFace.localScale.x);
    Assert.Equal(1f, face.color.a);
    Assert.Equal(1f, archibald.textLine.localScale.x);
    Assert.Equal("AvatarChange", SoundManager.Source2D.clip.name);
    AudioSource voice = archibald.GetComponent<AudioSource>();
    Assert.Equal("archibald_text_typewriter_loop", voice.clip.name);
    // Typing plays the looping typewriter clip on the character's own AudioSource.
    Assert.True(voice.isPlaying && voice.loop);

    bool mouthMoved = false;
    for (int frame = 0; frame < 10; frame++)
    {
      Host.RunFrame(0.02f);
      // The mouth is checked once per frame, because it only opens now and then while typing.
      mouthMoved |= archibald.mouthOpen.activeSelf;
    }
    Assert.True(mouthMoved);
    // Comparing against the same-length prefix checks that letters appear in order. The 9 to 12
    // characters bound how fast they appear.
    Assert.Equal("Hello Ada, let's r".Substring(0, archibald.textChat.text.Length), archibald.textChat.text);
    Assert.InRange(archibald.textChat.text.Length, 9, 12);

    Host.Run(1f);
    // The callback fires once, with the whole text, after which the voice stops and the mouth
    // closes.
    Assert.Equal(new[] { "Hello Ada, let's race!" }, finished);
    Assert.False(voice.isPlaying);
    Assert.False(archibald.mouthOpen.activeSelf);
    Assert.True(archibald.mouthClose.activeSelf);
  }

  [Fact]
  public void Archibald_SkipShowsTheWholeTextAndStopsTyping()
  {
    List<string> finished;
    ArchibaldBehaviour archibald = MakeArchibald(out finished);
    archibald.StartTypewriter();
    Host.Run(0.6f);
    // At 0.6 s typing is already under way, so this skips mid-text.
    archibald.EndTypeWriter();
    Host.Run(1f);
    Assert.Equal(new[] { "Hello Ada, let's race!" }, finished);
    Assert.False(archibald.GetComponent<AudioSource>().isPlaying);

    // Skipped during the face's intro, typing never starts.
    finished.Clear();
    archibald.textChat.text = string.Empty;
    archibald.StartTypewriter();
    // 0.2 s falls inside the 0.52 s face intro seen above.
    Host.Run(0.2f);
    archibald.EndTypeWriter();
    Host.Run(1f);
    Assert.Equal(new[] { "Hello Ada, let's race!" }, finished);
    Assert.False(archibald.GetComponent<AudioSource>().isPlaying);
  }

  [Fact]
  public void Archibald_BlinksAndMovesEachEyebrow()
  {
    List<string> finished;
    ArchibaldBehaviour archibald = MakeArchibald(out finished);
    // The eyes start closed, and by 0.16 s they are open.
    Assert.True(archibald.eyesClose.activeSelf);
    Host.Run(0.16f);
    Assert.True(archibald.eyesOpen.activeSelf);

    float openTime = 0f, closedTime = 0f;
    List<float> openings = new List<float>();
    float[] highest = new float[2];
    int rises = 0;
    bool wasUp = false;
    // The loop covers 1500 frames of 0.02 s, which is 30 s.
    for (int frame = 0; frame < 1500; frame++)
    {
      Host.RunFrame(0.02f);
      if (archibald.eyesOpen.activeSelf)
        openTime += 0.02f;
      else
      {
        closedTime += 0.02f;
        // An open stretch is recorded only when the eyes close again.
        if (openTime > 0f)
          openings.Add(openTime);
        openTime = 0f;
      }
      float left = archibald.eyebrowLeft.transform.localPosition.y;
      // Clamping between the running maximum and 99 keeps the higher of the two, which makes this
      // a running peak.
      highest[0] = Mathf.Clamp(left, highest[0], 99f);
      highest[1] = Mathf.Clamp(archibald.eyebrowRight.transform.localPosition.y, highest[1], 99f);
      if (left > 4.99f && !wasUp)
        rises++;
      // An eyebrow counts as up from reaching 5 until it falls back to 0.01 or below, so each
      // raise is counted once.
      wasUp = left > 4.99f || (wasUp && left > 0.01f);
    }
    Assert.NotEmpty(openings);
    // Every open stretch lasts between 2.5 s and 3.5 s, give or take a frame.
    Assert.All(openings, time => Assert.InRange(time, 2.48f, 3.52f));
    Assert.Equal(5f, highest[0], 0.01f);
    Assert.Equal(5f, highest[1], 0.01f);
    Assert.InRange(rises, 3, 8);
  }
}
