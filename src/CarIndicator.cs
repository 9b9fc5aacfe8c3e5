/*
 * Spins the object endlessly with DOTween, then after seven seconds fades its sprite out over one
 * second and deactivates the object.
 */
using DG.Tweening;
using UnityEngine;

public class CarIndicator : MonoBehaviour
{
    SpriteRenderer spriteRenderer;
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    void Start()
    {
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOLocalRotate(new Vector3(0, 0, -360), 10, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
        // A loop count of -1 repeats forever, adding another -360 degrees every ten seconds.
        sequence.SetLoops(-1);

        DOVirtual.DelayedCall(7, () => 
        {
            spriteRenderer.DOFade(0, 1).OnComplete(() => 
            {
                gameObject.SetActive(false);
            });

        });
    }
}
