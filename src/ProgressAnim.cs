using DG.Tweening;
using UnityEngine;

/// <summary>
/// On the progress button: a short pulse of its scale when a spark arrives.
/// </summary>
public class ProgressAnim : MonoBehaviour
{
    private Vector3 _startScale;
    private Sequence _sequence;

    private void Awake()
    {
        _startScale = transform.localScale;
    }

    public void Anim()
    {
        // A pulse still running starts again from the start scale, so pulses never add up.
        _sequence.Kill();
        transform.localScale = _startScale;
        _sequence = DOTween.Sequence();
        _sequence.Append(transform.DOScale(_startScale * 1.2f, 0.15f));
        _sequence.Append(transform.DOScale(_startScale, 0.15f));
        _sequence.Play();
    }
}
