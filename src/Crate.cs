/*
 * A crate drops from its spawn height to a random or forced height within the game area, playing a
 * Spine "fly" animation and then landing and standing. The profile keeps a per-level crate count
 * under the key level + 1, raised on creation unless the crate was generated at start and lowered
 * once in Death, which also stores the time of the last crate.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

public class Crate : MonoBehaviour
{
    public float DropPoint;
    public int Layer { get; private set; }
    public int Level { get; private set; }

    private SkeletonAnimation _skeletonAnimation;
    private Sequence seq;

    private Collider2D _collider;
    private Renderer[] _renderer;
    private Sequence _createTween;

    private bool _isDeath;

    public void SetStartState(int level, int layer, bool tutorial = false, bool generatedAtStart = false, float forceDropY = Single.MinValue)
    {
        Level = level;
        Layer = layer;
        _skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        _skeletonAnimation.state.SetAnimation(0, "fly", false);

        // The default forceDropY of Single.MinValue means no forced height; any value above -10000
        // is used as the drop height as given.
        var y = forceDropY > -10000 ? forceDropY : Random.Range(GameController.GameArea.yMin, GameController.GameArea.yMax);
        DropPoint = y;
        _createTween = DOTween.Sequence();
        // A 0.8-second cubic ease-in fall, with the landing animation started on completion.
        _createTween.Append(transform.DOMove(new Vector3(transform.position.x, y, transform.position.z), 0.8f).SetEase(Ease.InCubic).OnComplete(SetIdleAnim));
        _collider = GetComponent<BoxCollider2D>();
        // The renderer array holds only the skeleton's MeshRenderer, so the sorting methods'
        // SpriteRenderer fallback applies only before SetStartState.
        _renderer = new Renderer[1];
        _renderer[0] = GetComponentInChildren<MeshRenderer>();

        if (!generatedAtStart)
        {
            var catAtProfile = Level + 1;
            var alreadyGenerated = BaseProfile.instance.GetCrateAtGame(catAtProfile);
            BaseProfile.instance.SetCrateAtGame(catAtProfile, alreadyGenerated + 1);
        }
        _isDeath = false;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the rest still runs. The guard lowers the
    /// count once, and the timestamp is whole seconds since GameController.BaseDateTime in local
    /// time.
    /// </summary>
    public void Death()
    {
        Destroy(gameObject);
        if (_isDeath)
        {
            return;
        }
        _isDeath = true;
        var catAtProfile = Level + 1;
        var alreadyGenerated = BaseProfile.instance.GetCrateAtGame(catAtProfile);
        BaseProfile.instance.SetCrateAtGame(catAtProfile, alreadyGenerated - 1);

        BaseProfile.instance.lastCrateGeneratedTimestamp = (long) (DateTime.Now - GameController.BaseDateTime).TotalSeconds;


    }

    private void OnDestroy()
    {
        if (_createTween != null)
        {
            _createTween.Kill();
            _createTween = null;
        }
    }


    private void SetIdleAnim()
    {
        _createTween = null;
        // Plays "landing" once on track 1, then queues "stand" looping after it.
        _skeletonAnimation.state.SetAnimation(1, "landing", false);
        _skeletonAnimation.state.AddAnimation(1, "stand", true, 0f);


        _skeletonAnimation.loop = false;
        _skeletonAnimation.AnimationName = "landing";
        _skeletonAnimation.loop = true;
        _skeletonAnimation.AnimationName = "stand";
    }
    

    public Collider2D GetCollider()
    {
        return _collider;
    }

    public Renderer GetRenderer(int id = 0)
    {
        return _renderer[id];
    }

    public void SetSortingOrderLayer(string name)
    {
        if (_renderer == null)
        {
            _renderer = GetComponentsInChildren<SpriteRenderer>();
        }

        for (int i = 0; i < _renderer.Length; i++)
        {
            _renderer[i].sortingLayerName = name;
        }
    }

    public void SetSortingOrderId(int value)
    {
        if (_renderer == null)
        {
            _renderer = GetComponentsInChildren<SpriteRenderer>();
        }

        for (int i = 0; i < _renderer.Length; i++)
        {
            // Unlike Cat, every renderer gets the same order.
            _renderer[i].sortingOrder = value;
        }
    }
}
