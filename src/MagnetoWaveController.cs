using DG.Tweening;
using UnityEngine;

/// <summary>
/// A magnet wave between two cats being pulled together; pooled, so it hides when it arrives.
/// </summary>
public class MagnetoWaveController : MonoBehaviour
{
    private const float MoveTime = 0.5f;

    public void Show(Vector3 from, Vector3 to)
    {
        gameObject.SetActive(true);
        transform.position = from;
        transform.DOMove(to, MoveTime).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
