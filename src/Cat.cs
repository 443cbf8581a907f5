/*
 * A merge-game cat that earns coins on a timer, wanders inside GameController.GameArea, can be
 * dragged and dropped for GameController to resolve, and glides to a point during merges through
 * ForceMove. SetStartState must run first, since it sets the cached transform, fish pool, collider
 * and initial step that Update relies on. Update moves the cat by adding _step per second each
 * frame, and targets are set through SetTargetPosition. Every two seconds an empty DOTween
 * sequence's completion adds score, spawns a coin fish and picks the next wander target.
 * BaseProfile's per-level cat count goes up on creation and down on Death.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Cat : MonoBehaviour
{
    /// <summary>
    /// Base coin value for each cat level, indexed by CatLevel, so levels 0 to 24 are valid.
    /// SetUpgradeLevel doubles the value, adds 10% per universe level and multiplies by upgrade
    /// level + 1.
    /// </summary>
    public static readonly float[] CatCoins = new float[] {0.5f, 1.5f, 4f,  9.5f,  21f,  44.5f,  92f,  187.5f,  379f,  762.5f,  1530f,  3065.5f,  6137f,  12280.5f,  24568f,  49143.5f,  98295.0f,  196590.0f,  393180.0f,  471816,  566179,  679415,  815298,  978358.0f,  1174029 };
        
    /// <summary>
    /// Group of six levels this cat belongs to, level / 6 rounded down; for example, level 13 gives
    /// 2.
    /// </summary>
    public int Layer;
    public bool IsHided;
    public bool IsTransition;
    private bool _isDragging;
    private int _coinsPerFish = 1;
    private float _maxMove = 0.1f;
    public GameController GameController;
    public GameObject MagnetoPopup;

    private bool _isDragged;
    private Vector3 screenPoint;
    private Vector3 offset;

    public bool IsStartMerging;


    private Action _onForceMoveComplete;
    private bool _forceMove;
    private Vector3 _forceMovePosition;

    /// <summary>
    /// Time of the last tap that paid out, so taps earn at most once per 0.2 seconds.
    /// </summary>
    private float _lastTap;


    public int CatLevel;
    private bool _isReady;
    /// <summary>
    /// Countdown in seconds to the next coin cycle, reloaded with CoinDefaultTime each time it runs
    /// out.
    /// </summary>
    private float _coinCreationTime;
    private const float CoinDefaultTime = 2f;
    private bool _isDeath;
    private int _currentUpgradeLevel;
    private Transform _transform;
    private Vector3 _targetPosition;
    /// <summary>
    /// Velocity in units per second. It is the whole offset to the target, so a move takes about
    /// one second whatever its length.
    /// </summary>
    private Vector3 _step;
    public TextMesh CatLevelLabel;

    private CircleCollider2D _collider;
    /// <summary>
    /// Cached child SpriteRenderers. Index 0 is the first one found and is the one shown or hidden
    /// by Update.
    /// </summary>
    private Renderer[] _renderer;
    private GOStack<Fish> _fishStack;
    private bool _isMaxLevelCat;

    /// <summary>
    /// mySequence carries the coin cycle and seq the random-point move; both are killed in Death
    /// and OnDestroy.
    /// </summary>
    private Sequence mySequence;
    private Sequence seq;

    private void Start()
    {
        GameController.SaveProgress();
    }

    /// <summary>
    /// The z part is dropped from _step. Example: a target 2 units to the right gives a step of (2,
    /// 0), and Update stops the cat once it is within 0.05 of the target.
    /// </summary>
    private void SetTargetPosition(Vector3 target)
    {
        _targetPosition = target;
        _step = new Vector3(_targetPosition.x - _transform.position.x, _targetPosition.y - _transform.position.y);
    }

    public Vector3 StartScale;


    /// <summary>
    /// Sets up a freshly created cat; isRessurect marks a restored cat that must not be counted
    /// again in the profile.
    /// </summary>
    public void SetStartState(int level, Sprite sprite, bool isRessurect, int catUpgrade, GOStack<Fish> fishStack)
    {
        _fishStack = fishStack;
        _transform = transform;
        _transform.position = new Vector3(_transform.position.x, _transform.position.y, 0);
        SetTargetPosition(_transform.position);
        _currentUpgradeLevel = catUpgrade;

        Layer = Mathf.FloorToInt(level / 6f);
        CatLevel = level;

        // A cat on the last sprite index is the max-level cat. It is tripled in size, centred at x
        // = 0 and given a vertical step of 0.5 units per second, which Update turns into bobbing.
        if (level >= GameController.CatSprites.Length - 1)
        {
            _isMaxLevelCat = true;
            _transform.localScale = _transform.localScale * 3;
            _transform.position = new Vector3(0, _transform.position.y, _transform.position.z);
            SetTargetPosition(_transform.position);
            _step = new Vector2(0, 0.5f);
        }
        else
        {
            _isMaxLevelCat = false;
            // Size grows by 5% per level within a group of six; for example, level 8 gives 8 % 6 =
            // 2, so the scale is multiplied by 1.05² ≈ 1.1025.
            _transform.localScale = _transform.localScale * Mathf.Pow(1.05f, level % 6);
            StartScale = _transform.localScale;
        }

        // A random first delay between 0 and 2 seconds keeps cats made together from paying out on
        // the same frame.
        _coinCreationTime = UnityEngine.Random.Range(0f, CoinDefaultTime);
        SetUpgradeLevel(_currentUpgradeLevel);


        ((SpriteRenderer) GetRenderer()).sprite = sprite;
        // A temporary CircleCollider2D is added to the sprite's object so Unity sizes it to the
        // sprite. Its radius and offset, moved 0.5 down, are then copied to a trigger collider on
        // this object, and the temporary one is destroyed.
        var fakeCollider = GetRenderer().gameObject.AddComponent<CircleCollider2D>();
        fakeCollider.radius = fakeCollider.radius * 1f;
        fakeCollider.offset = new Vector2(fakeCollider.offset.x, fakeCollider.offset.y - 0.5f);
        fakeCollider.isTrigger = true;
        _collider = gameObject.AddComponent<CircleCollider2D>();
        _collider.radius = fakeCollider.radius;
        _collider.offset = fakeCollider.offset;
        _collider.isTrigger = true;
        Destroy(fakeCollider);

        // The profile key is level + 1, matching the decrement in Death.
        if (!isRessurect)
        {
            var catAtProfile = CatLevel + 1;
            var alreadyGenerated = BaseProfile.instance.GetCatAtGame(catAtProfile);
            BaseProfile.instance.SetCatAtGame(catAtProfile, alreadyGenerated + 1);
        }

        StartBehaviour();
    }

    public void SetUpgradeLevel(int level)
    {
        _currentUpgradeLevel = level;
        // The cast truncates before the upgrade multiply. Example: level 2 with universe level 3
        // gives (int)(4 × 2 × 1.3) = 10, and with upgrade 1 that becomes 10 × 2 = 20.
        _coinsPerFish = ((int)(CatCoins[CatLevel] * 2f * (1 + BaseProfile.instance.UniverseLevel*0.1f))) * (_currentUpgradeLevel + 1);

        // The upgrade label is shown only from upgrade 1 upward.
        if (_currentUpgradeLevel >= 1)
        {
            CatLevelLabel.gameObject.SetActive(true);
            CatLevelLabel.text = _currentUpgradeLevel.ToString();
        }
        else
        {
            CatLevelLabel.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// The _isDeath guard makes sure the profile count is lowered only once per cat.
    /// </summary>
    public void Death()
    {
        if (_isDeath)
        {
            return;
        }

        mySequence.Kill();
        seq.Kill();
        _isDeath = true;
        var catAtProfile = CatLevel + 1;
        var alreadyGenerated = BaseProfile.instance.GetCatAtGame(catAtProfile);
        BaseProfile.instance.SetCatAtGame(catAtProfile, alreadyGenerated - 1);
        Destroy(gameObject);
    }


    private void StartBehaviour()
    {
        _isReady = true;
        _isDeath = false;
    }

    public void SetReady(bool state)
    {
        _isReady = state;
    }

    private void AnimateCoinAppear()
    {
        mySequence = DOTween.Sequence();
        mySequence.OnComplete(() =>
        {
            SpawnFish();
            // In the tutorial, and for the max-level cat, coins still come but the cat does not
            // wander.
            if (!GameController.isTutor && !_isMaxLevelCat)
            {
                Move();
            }
        });
    }

    /// <summary>
    /// Tweens to a random point in the game area over 0.4 seconds, with z set to 0. On completion
    /// it clears IsTransition and makes the cat ready again.
    /// </summary>
    public void GoToRandomPoint()
    {
        var x = UnityEngine.Random.Range(GameController.GameArea.xMin, GameController.GameArea.xMax);
        var y = UnityEngine.Random.Range(GameController.GameArea.yMin, GameController.GameArea.yMax);
        seq = DOTween.Sequence();
        seq.Append(GetComponent<Transform>().DOMove(new Vector2(x, y), 0.4f));
        seq.OnComplete(() =>
        {
            IsTransition = false;
            SetReady(true);
        });
        seq.Play();
    }

    #region Sequence Destroy

    /// <summary>
    /// Killing the sequences here stops their callbacks from running against a destroyed cat.
    /// </summary>
    private void OnDestroy()
    {
        if (mySequence!=null)
        {
            mySequence.Kill();
            mySequence = null;
        }
        if (seq!=null)
        {
            seq.Kill();
            seq = null;
        }
    }

    #endregion
    
    /// <summary>
    /// Coins earned per cycle, doubled while GameController.isMultiplierScore is set.
    /// </summary>
    public int GetCoinsGenerating()
    {
        return _coinsPerFish * (!GameController.isMultiplierScore ? 1 : 2);
    }

    /// <summary>
    /// Score is added even for hidden cats; the fish visual is skipped while hidden or while the
    /// parent is scaled away from 1. A tap (showFish false) pays half, rounded up. Example: 3 coins
    /// per fish, no multiplier, tap gives ceil(1.5) = 2.
    /// </summary>
    private void SpawnFish(bool showFish = true)
    {
        if (_fishStack == null)
        {
            return;
        }
        int amount = Mathf.CeilToInt(_coinsPerFish * (!GameController.isMultiplierScore ? 1 : 2) / (!showFish ? 2f : 1f));
        GameController.IncreaseScoreAmount(amount);

        if (IsHided)
        {
            return;
        }

        if (Mathf.Approximately(transform.parent.lossyScale.x, 1))
        {
            Fish fish = _fishStack.Get();
            // The fish is mirrored on the right half of the screen.
            if (GetComponent<Transform>().position.x > 0)
            {
                fish.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                fish.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
            }

            fish.gameObject.SetActive(true);
            fish.Init();
            fish.GetRenderer().sortingLayerName = "game";
            fish.transform.position = new Vector3(_transform.position.x + .5f, _transform.position.y, _transform.position.z);
            fish.Anim(amount, showFish);
        }
    }


    /// <summary>
    /// Ignored while merging, in transition or while the magnet popup is open. Otherwise a tap pays
    /// out, then the cat is picked up and its running tweens are stopped.
    /// </summary>
    private void OnMouseDown()
    {
        if (IsStartMerging)
            return;
        if (!IsTransition &&!MagnetoPopup.activeSelf) 
        {
            if (Time.time > _lastTap + 0.2f)
            {
                _lastTap = Time.time;
                GenerateCoin();
            }
            _isDragged = true;
            GameController.catPickUp.pitch = GameController.GetPitch(CatLevel);
            GameController.catPickUp.Play();
            // Rewinding the coin sequence keeps its completion from spawning a fish and choosing a
            // wander target while the cat is held.
            mySequence.Rewind(true);
            transform.DOKill(false);

            // With the target set to the current position, Update's arrival check clears _step,
            // which halts any wander in progress.
            _targetPosition = _transform.position;
            // Stores the offset between the cat and the pointer at the cat's screen depth, so
            // dragging keeps the point where it was grabbed.
            screenPoint = Camera.main.WorldToScreenPoint(_transform.position);
            offset = _transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,
                    Input.mousePosition.y,
                    screenPoint.z));
        }
    }

    private void GenerateCoin()
    {
        SpawnFish(false);
    }

    public Collider2D GetCollider()
    {
        return _collider;
    }

    /// <summary>
    /// Lazily caches the child SpriteRenderers; an id past the array length throws.
    /// </summary>
    public Renderer GetRenderer(int id = 0)
    {
        if (_renderer == null)
        {
            _renderer = GetComponentsInChildren<SpriteRenderer>();
        }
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
            // Each later renderer gets one lower order, so the first child renderer draws on top.
            _renderer[i].sortingOrder = value - i;
        }
    }

    /// <summary>
    /// The max-level cat cannot be dragged. The dragged position is clamped to the game area with z
    /// set to 0.
    /// </summary>
    private void OnMouseDrag()
    {
        if (IsStartMerging)
            return;
        if (!IsTransition && !MagnetoPopup.activeSelf)
        {
            if (_isMaxLevelCat)
            {
                return;
            }

            _isDragging = true;
            var curScreenPoint = new Vector3(Input.mousePosition.x,
                Input.mousePosition.y,
                screenPoint.z);

            var curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
            curPosition = new Vector3(Mathf.Clamp(curPosition.x, GameController.GameArea.xMin, GameController.GameArea.xMax),
                                      Mathf.Clamp(curPosition.y, GameController.GameArea.yMin, GameController.GameArea.yMax),
                                      0);
           _transform.position = curPosition;
        }
    }

    /// <summary>
    /// On release after a drag, the raw pointer position is tested against the area, not the
    /// clamped one. A pointer outside sends the cat toward a random point in the area; inside,
    /// GameController resolves the drop and may merge.
    /// </summary>
    private void OnMouseUp()
    {
        if (!IsTransition && !MagnetoPopup.activeSelf)
        {
            _isDragged = false;
            if (_isDragging)
            {
                _isDragging = false;
                GameController.droppedCat = gameObject;
                var curScreenPoint = new Vector3(Input.mousePosition.x,
                    Input.mousePosition.y,
                    screenPoint.z);
                var curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
                var xMin = GameController.GameArea.xMin;
                var xMax = GameController.GameArea.xMax;
                var yMin = GameController.GameArea.yMin;
                var yMax = GameController.GameArea.yMax;
                if (curPosition.x > xMax || curPosition.x < xMin || curPosition.y < yMin || curPosition.y > yMax)
                {
                    var x = UnityEngine.Random.Range(xMin, xMax);
                    var y = UnityEngine.Random.Range(yMin, yMax);
                    SetTargetPosition(new Vector3(x, y, 0));
                }
                else
                {
                    GameController.CheckDroppedCatPosition(this, CatLevel);
                }
            }
        }
    }

    /// <summary>
    /// Picks a random x and a y inside one horizontal band. The band index is CatLevel % 6 out of
    /// columns + 1 bands, where columns is catsOpened % 6 when the opened cats reach only this
    /// cat's group, otherwise 5.
    /// </summary>
    private void Move()
    {
        var xMin = GameController.GameArea.xMin;
        var xMax = GameController.GameArea.xMax;
        var yMin = GameController.GameArea.yMin;

        var x = UnityEngine.Random.Range(xMin, xMax);

        // Example: catsOpened 9 and CatLevel 2 give 9 / 6 = 1 > 0, so columns = 5 and there are 6
        // bands; band 2 starts at yMin + height × 2/6.
        var columns = BaseProfile.instance.catsOpened / 6 <= CatLevel / 6 ? BaseProfile.instance.catsOpened % 6 : 5;
        var columnHeight = GameController.GameArea.height / (columns + 1);
        int i = CatLevel % 6;
        float yMinCenter = yMin + GameController.GameArea.height * i / (columns + 1);
        // The band's upper edge is clamped into [0, yMax].
        var y = UnityEngine.Random.Range(yMinCenter, Mathf.Clamp(yMinCenter + columnHeight, 0f, GameController.GameArea.yMax));
        var targetPoint = new Vector3(x, y, 0);
        var distance = (targetPoint - _transform.position).magnitude;
        Vector3 moveTarget = Vector3.zero;
        // Each step covers at most one unit toward the chosen point. A point within one unit
        // leaves moveTarget at zero, so the cat stays where it is.
        if (distance > 1)
        {
            moveTarget = (targetPoint - _transform.position).normalized;                           
        }
                
        SetTargetPosition(moveTarget + _transform.position);
    }

    /// <summary>
    /// Turns off normal behaviour and the collider, and marks the cat as merging, so it cannot be
    /// picked up or merged with another cat while it glides to pos.
    /// </summary>
    public void ForceMove(Vector3 pos, Action onComplete = null)
    {
        _forceMove = true;
        IsStartMerging = true;
        _forceMovePosition = pos;
        _onForceMoveComplete = onComplete;
        SetReady(false);
        GetComponent<CircleCollider2D>().enabled = false;
    }


    /// <summary>
    /// While ready, the cat is frozen whenever its parent is scaled below 0.99. Otherwise it runs
    /// the coin timer, then bobs if it is the max-level cat or steps toward its target. While not
    /// ready, only a pending ForceMove is animated.
    /// </summary>
    private void Update()
    {
        if (_isReady)
        {
            GetRenderer().enabled = !IsHided;
            if (_transform.parent.lossyScale.x < 0.99f)
            {
                return;
            }

            if (_coinCreationTime > 0)
            {
                _coinCreationTime -= Time.deltaTime;
            }
            else
            {
                // The timer reloads even while the cat is dragged, so that cycle is skipped rather
                // than deferred.
                _coinCreationTime = CoinDefaultTime;
                if (!_isDragged)
                {
                    AnimateCoinAppear();
                }
            }

            // Hidden cats keep earning but do not move.
            if (IsHided)
            {
                return;
            }

            if (_isMaxLevelCat)
            {
                _transform.position += _step * Time.deltaTime;

                // The max-level cat bobs between y = -0.1 and 1.5, with its step reversed each
                // time it is clamped back at an edge.
                if (_transform.position.y > 1.5f || _transform.position.y < -0.1f)
                {
                    var y = Mathf.Clamp(_transform.position.y, -0.1f, 1.5f);
                    _transform.position = new Vector3(_transform.position.x, y, _transform.position.z);
                    _step *= -1;
                }
                
                return;
            }

            if (_step.sqrMagnitude > 0.01f)
            {
                _transform.position += _step * Time.deltaTime;

                //If was taken and moved out of available area
                float xMin = GameController.GameArea.xMin;
                float xMax = GameController.GameArea.xMax;
                float yMin = GameController.GameArea.yMin;
                float yMax = GameController.GameArea.yMax;
                // Leaving the area, for instance after a release outside it, stops motion where
                // the cat stands.
                if (_transform.position.x < xMin || _transform.position.x > xMax || _transform.position.y < yMin ||_transform.position.y > yMax)
                {
                    _step = Vector2.zero;
                    _targetPosition = _transform.position;
                }
            }

            if ((_targetPosition - _transform.position).magnitude < 0.05f)
            {
                _step = Vector2.zero;
                _targetPosition = _transform.position;
            }
        }
        else if (_forceMove)
        {
            GetRenderer().enabled = !IsHided;
            // Each frame covers a tenth of the remaining distance, so the speed depends on frame
            // rate. The cat snaps into place within 0.1 units, and the callback runs once.
            _transform.position += (_forceMovePosition - _transform.position) / 10f;
            if ((_transform.position - _forceMovePosition).sqrMagnitude < 0.01f)
            {
                _transform.position = _forceMovePosition;
                _forceMove = false;
                if (_onForceMoveComplete != null)
                {
                    _onForceMoveComplete();
                }
            }
        }
    }
}
