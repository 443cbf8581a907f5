/*
 * Plays a one-second flight in which a sprite moves from a given position and scale to a level
 * button's position while its alpha fades to zero, then hides itself. The object deactivates
 * itself in Awake, and ShowAt turns it back on. Each call kills the running sequence before
 * building a new one, so only one flight is ever live.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent (typeof (SpriteRenderer))]
public class BubbleCatController : MonoBehaviour
{
    private SpriteRenderer _sprite;
    private Sequence _sequence;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void ShowAt(Vector3 pos, Vector3 scale, Sprite sprite, Transform levelButton)
    {
        gameObject.SetActive(true);
        GetRenderer().sprite = sprite;
        GetRenderer().color = Color.white;
        transform.localScale = scale;
        transform.position = pos;
        // Killing the old sequence does not fire its OnComplete, so an earlier flight cannot hide
        // the object partway through this new one.
        ClearSequence();
        _sequence = DOTween.Sequence();
        _sequence.Join(transform.DOMove(levelButton.position, 1));
        _sequence.Join(GetRenderer().DOColor(new Color(1, 1, 1, 0), 1));
        _sequence.OnComplete(() =>
        {
            gameObject.SetActive(false);
            ClearSequence();
        });
        _sequence.Play();
    }

    private SpriteRenderer GetRenderer()
    {
        if (_sprite == null)
        {
            _sprite = GetComponent<SpriteRenderer>();
        }

        return _sprite;
    }

    private void ClearSequence()
    {
        if (_sequence != null)
        {
            _sequence.Kill();
            _sequence = null;
        }
    }
}
