/*
 * Animates a talking character face and types out its chat line. Start reads the chat label's text
 * as a format string, fills in the player name, stores the result and clears the label; it then
 * starts an endless blink loop and two eyebrow loops that restart themselves. StartTypewriter
 * plays an intro tween, after which TypeWriterCR adds one character at a time while the mouth
 * flaps. EndTypeWriter ends typing, either when the coroutine finishes or when called early to
 * skip, and shows the full text. Coroutines are started and stopped by name, so those strings must
 * match the method names.
 */
using TMPro;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ArchibaldBehaviour : MonoBehaviour
{
  #region Delegates
  /// <summary>
  /// Signature of the callback that EndTypeWriter invokes once the full text is shown.
  /// </summary>
  public delegate void OnFinishTypewriter();
  #endregion

  #region Constants
  /// <summary>
  /// Seconds between characters. A coroutine resumes at most once per frame, so at 60 fps the text
  /// grows by about one character per frame.
  /// </summary>
  const float TEXT_DELAY = 0.01f;
  #endregion

  #region Public properties
  public GameObject eyesOpen;
  public GameObject eyesClose;
  public GameObject eyebrowLeft;
  public GameObject eyebrowRight;
  public GameObject mouthOpen;
  public GameObject mouthClose;

  public TextMeshProUGUI textChat;
  public Transform archibaldFace;
  public Transform textLine;
  public OnFinishTypewriter onFinishTypewriter;
  #endregion

  #region Private properties
  /// <summary>
  /// Both timers start at 0, so the first frame of each loop toggles the eyes or the mouth at once.
  /// </summary>
  float blinkTime;
  float talkTime;

  /// <summary>
  /// One rest height for both eyebrows, taken from the left one.
  /// </summary>
  float eyebrowsInitialPosY;
  Sequence eyebrowLeftSeq;
  Sequence eyebrowRightSeq;

  string stringChat;
  public bool runningText;
  /// <summary>
  /// Index in stringChat of the next character to append.
  /// </summary>
  int textPosition;
  /// <summary>
  /// EndTypeWriter clears this, so a skip during the intro stops the intro's OnComplete from
  /// starting TypeWriterCR.
  /// </summary>
  public bool isTypewriter = false;
  #endregion

  #region Unity lifecycle
  void Start()
  {
    // With a label text of "Hi {0}", stringChat becomes "Hi " followed by the player name.
    stringChat = string.Format(textChat.text, UnitySingleton<PlayerDataManager>.instance.playerData.playerName);
    textChat.text = string.Empty;

    // Read before the eyebrow tweens start, while the eyebrow is still at rest.
    eyebrowsInitialPosY = eyebrowLeft.transform.localPosition.y;

    StartCoroutine("BlinkCR");
    UpdateEyebrow(true);
    UpdateEyebrow(false);
  }

  void OnDestroy()
  {
    // The eyebrow cycles run on DOTween's own object, so they end here with the character.
    if (eyebrowLeftSeq != null)
      eyebrowLeftSeq.Kill();
    if (eyebrowRightSeq != null)
      eyebrowRightSeq.Kill();
  }
  #endregion

  #region Methods

  public void StartTypewriter()
  {
    isTypewriter = true;
    // The face starts scaled to zero and transparent, and the text line is collapsed to zero
    // width.
    archibaldFace.localScale = Vector3.zero;
    textLine.localScale = new Vector3(0f, 1f, 1f);
    archibaldFace.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
    
    Sequence seq = DOTween.Sequence();

    // Over 0.5 s the face grows with an InExpo ease, and the sound plays when the growth ends.
    seq.Append(archibaldFace.DOScale(Vector3.one, 0.5f).SetEase(Ease.InExpo).OnComplete(delegate
    {
      SoundManager.PlaySFX("AvatarChange");
    }));

    // Join runs the fade alongside the scale, so both finish at 0.5 s.
    seq.Join(archibaldFace.GetComponent<Image>().DOFade(1f, 0.5f));

    // A zero-length scale snaps the text line to full width at 0.5 s. SetUpdate(true) runs the
    // whole sequence on unscaled time.
    seq.Append(textLine.DOScale(Vector3.one, 0f).SetEase(Ease.Linear)).
    SetUpdate(true).
    OnComplete(delegate
    {
      if (isTypewriter)
        StartCoroutine("TypeWriterCR");
    });
  }

  public void EndTypeWriter()
  {
    // Stopping the coroutine before writing stringChat keeps any later character from being
    // appended after the full text.
    SoundManager.StopSFXObject(gameObject);
    runningText = false;
    isTypewriter = false;
    Talk(false);
    StopCoroutine("TypeWriterCR");
    textChat.text = stringChat;
    if (onFinishTypewriter != null)
      onFinishTypewriter();
  }

  IEnumerator TypeWriterCR()
  {
    SoundManager.PlaySFXLoop(gameObject, "archibald_text_typewriter_loop");
    Talk(true);
    runningText = true;
    // Each pass appends stringChat[textPosition] and advances the index, so "Hi" takes two passes.
    while (textPosition < stringChat.Length)
    {
      textChat.text += stringChat[textPosition++];
      yield return new WaitForSeconds(TEXT_DELAY);
    }
    runningText = false;
    // By now the label already holds the whole text; this call stops the sound and mouth and fires
    // the callback.
    EndTypeWriter();
  }
  #endregion

  #region Talk methods
  /// <summary>
  /// True starts the mouth loop; false stops it and leaves the mouth closed.
  /// </summary>
  public void Talk(bool isTalk)
  {
    if (isTalk)
      StartCoroutine("TalkCR");
    else
    {
      StopCoroutine("TalkCR");
      mouthOpen.SetActive(false);
      mouthClose.SetActive(true);
    }
  }

  IEnumerator TalkCR()
  {
    while (true)
    {
      talkTime -= Time.deltaTime;
      if (talkTime <= 0)
        UpdateTalk();

      yield return null;
    }
  }

  void UpdateTalk()
  {
    bool isOpen = mouthOpen.activeInHierarchy;
    // The mouth toggles every 0.1 s while talking.
    talkTime = 0.1f;
    mouthOpen.SetActive(!isOpen);
    mouthClose.SetActive(isOpen);
  }
  #endregion

  #region Blink methods
  IEnumerator BlinkCR()
  {
    while (true)
    {
      blinkTime -= Time.deltaTime;
      if (blinkTime <= 0)
        UpdateBlink();

      yield return null;
    }
  }

  void UpdateBlink()
  {
    bool isOpen = eyesOpen.activeInHierarchy;
    // The eyes stay closed for 0.15 s and open for a random 2.5–3.5 s.
    blinkTime = isOpen ? 0.15f : Random.Range(2.5f, 3.5f);
    eyesOpen.SetActive(!isOpen);
    eyesClose.SetActive(isOpen);
  }
  #endregion

  #region Eyebrow methods

  /// <summary>
  /// Builds one random cycle: wait 1.5–5 s, rise 5 units in 0.5–1 s, hold 1.5–3 s, then fall back
  /// in 0.5–1 s. A cycle therefore lasts 4–10 s, and on completion the method calls itself to start
  /// a fresh one.
  /// </summary>
  void UpdateEyebrow(bool isLeft)
  {
    GameObject eyebrow = null;
    Sequence eyebrowSeq = null;
    if (isLeft)
    {
      eyebrow = eyebrowLeft;
      eyebrowSeq = eyebrowLeftSeq;
    }
    else
    {
      eyebrow = eyebrowRight;
      eyebrowSeq = eyebrowRightSeq;
    }
    if (eyebrowSeq != null)
      eyebrowSeq.Kill();

    float delay = Random.Range(1.5f, 5f);
    float upTime = Random.Range(0.5f, 1f);
    float downDelay = Random.Range(1.5f, 3f);
    float downTime = Random.Range(0.5f, 1f);

    // eyebrowSeq is a local copy, so the new sequence must be written back to the matching field
    // for later kills to reach it.
    eyebrowSeq = DOTween.Sequence();
    if (isLeft)
      eyebrowLeftSeq = eyebrowSeq;
    else
      eyebrowRightSeq = eyebrowSeq;

    // SetEase on the sequence makes the whole timeline linear, and SetUpdate(true) keeps it
    // running when time is scaled.
    eyebrowSeq.AppendInterval(delay).
    Append(eyebrow.transform.DOLocalMoveY(eyebrowsInitialPosY + 5f, upTime)).
    AppendInterval(downDelay).
    Append(eyebrow.transform.DOLocalMoveY(eyebrowsInitialPosY, downTime)).
    SetEase(Ease.Linear).
    SetUpdate(true).
    OnComplete(delegate
    {
      UpdateEyebrow(isLeft);
    });
  }
  #endregion
}
