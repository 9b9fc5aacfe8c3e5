/*
 * Shows a menu button's indicator image as a looping glow while selected, holds it at the pressed
 * color on submit, and hides it on deselect. Pointer hover selects the button, so mouse and
 * keyboard share one path.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GlowButton : MonoBehaviour, IPointerEnterHandler, ISubmitHandler, ISelectHandler, IDeselectHandler, IMoveHandler
{
	public Image imageIndicator;

	private Color buttonInactiveColor = Color.black;

	private Color buttonHighlightedColor = ConvertColor(215, 215, 185, 255);

	private Color buttonPressedColor = Color.white;

	private Color textInactiveColor = ConvertColor(251, 221, 195, 255);

	private Color textHighlightedColor = Color.black;

	private Color textPressedColor = Color.black;

	private Sequence glowSequence;

	private void Awake()
	{
		// Starts hidden in the inactive color.
		OnDeselect(null);
	}

	public static Color ConvertColor(int r, int g, int b, int a)
	{
		// Maps 0–255 channels to 0–1, e.g. 215 becomes about 0.843.
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	public void OnSelect(BaseEventData eventData)
	{
		imageIndicator.enabled = true;
		imageIndicator.color = buttonHighlightedColor;
		if (glowSequence != null)
		{
			glowSequence.Kill();
		}
		glowSequence = DOTween.Sequence();
		// Unscaled time keeps the glow running while the time scale is zero.
		glowSequence.SetUpdate(isIndependentUpdate: true);
		// Each 1.5-second cycle fades to white and back; -1 repeats it endlessly.
		glowSequence.Append(imageIndicator.DOColor(Color.white, 0.75f)).Append(imageIndicator.DOColor(buttonHighlightedColor, 0.75f))
			.SetEase(Ease.Linear)
			.SetLoops(-1);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		if (glowSequence != null)
		{
			glowSequence.Kill();
		}
		imageIndicator.enabled = false;
		imageIndicator.color = buttonInactiveColor;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Selecting here fires OnSelect, which starts the glow.
		EventSystem.current.SetSelectedGameObject(gameObject);
		SoundManager.PlaySFX("menu_highlight");
	}

	public void OnSubmit(BaseEventData eventData)
	{
		if (glowSequence != null)
		{
			glowSequence.Kill();
		}
		// The indicator stays enabled in this color until deselection.
		imageIndicator.color = buttonPressedColor;
	}

	public void OnMove(AxisEventData eventData)
	{
		SoundManager.PlaySFX("menu_highlight");
	}
}
