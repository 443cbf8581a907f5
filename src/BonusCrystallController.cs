using DG.Tweening;
using UnityEngine;

/// <summary>
/// The bonus crystal of a merge: it flies from the merge to Target, the crystal counter, and hides.
/// </summary>
public class BonusCrystallController : MonoBehaviour
{
    private const float FlyTime = 1f;

    public Transform Target;

    private Tween _tween;

    public void ShowAt(Vector3 pos)
    {
        // A crystal still flying starts again from pos.
        _tween.Kill();
        gameObject.SetActive(true);
        transform.position = pos;
        _tween = transform.DOMove(Target.position, FlyTime).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
