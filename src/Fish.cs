/*
 * A pooled coin-fish that turns a payout into a floating "+N" label on the CoinsHolder canvas,
 * then returns itself to the pool. Awake clones the coin prefab so each fish owns its own label,
 * caches its Text and Image, records the text colour and hides everything through Reset. Anim
 * schedules Reset three seconds later; Reset stops tweens, restores colours, parks the fish at
 * (100, 100) and deactivates it.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class Fish : MonoBehaviour
{
    private static readonly Color CLEAR_COLOR = new Color(1f, 1f, 1f, 0);
    private Camera _camera;
    public GameObject Coin;
    private MeshRenderer _meshRenderer;
    private Vector3 _startPos;
    private GameObject _mainCanvas;
    private Color _textColor;
    private Text _text;
    private Image _image;
    private float _coefficient;

    private Tween _fadeTween;
    private Sequence _coinTween;
    private bool timer;

    private void Awake()
    {
        _mainCanvas = GameObject.Find("CoinsHolder");
        _camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Replaces the prefab reference with a private instance, so fading one label does not
        // affect other fish.
        Coin = Instantiate(Coin);
        GetRenderer();
        CacheComponents();
        // The original text colour is kept so Reset can undo the fade.
        _textColor = Coin.transform.GetChild(0).GetComponent<Text>().color;
	    _startPos = transform.position;
        Reset();
    }

    public MeshRenderer GetRenderer()
    {
        if (_meshRenderer == null)
        {
            _meshRenderer = GetComponentInChildren<MeshRenderer>();
        }
        return _meshRenderer;
    }

    private void ClearAnim()
    {
        if (_fadeTween != null)
        {
            _fadeTween.Kill();
            _fadeTween = null;
        }

        if (_coinTween != null)
        {
            _coinTween.Kill();
            _coinTween = null;
        }
    }

    private void CacheComponents()
    {
        if (_text == null && Coin != null)
        {
            _text = Coin.transform.GetChild(0).GetComponent<Text>();
        }

        if (_image == null && Coin != null)
        {
            _image = Coin.GetComponent<Image>();
        }
    }

    public void Init()
    {
        GetComponent<SkeletonAnimation>().Initialize(true);
    }

    public void Anim(int coinsNum, bool showFish)
    {
        showFish = false;
        CacheComponents();
        // Cancelling first means a repeated Anim restarts the three-second reset rather than
        // stacking resets.
        CancelInvoke();        
        Invoke("Reset",3);
        if (showFish && _meshRenderer != null)
        {
            _fadeTween = _meshRenderer.materials[0].DOFade(0, 1).SetEase(Ease.InQuint).OnComplete(() => { ShowCoin(coinsNum); });
        }
        else
        {
            ShowCoin(coinsNum);
        }
    }

    private void ShowCoin(int coinsNum)
    {
        if (_meshRenderer != null)
        {
            Coin.gameObject.SetActive(true);
            _meshRenderer.sortingLayerName = "default";
            _text.text = string.Format("+" + GameController.FormatPrice(coinsNum));
            var coinPos = _camera.WorldToScreenPoint(transform.position);
            // The label is placed at the fish's screen position, 10 pixels higher.
            Coin.transform.position = new Vector3(coinPos.x, coinPos.y + 10, coinPos.z);
            _coinTween = DOTween.Sequence();
            // The label scales to one in 0.4 seconds while rising 30 pixels over 1 second. The
            // image fades over 0.5 seconds, and the text fades over the second half.
            _coinTween.Append(Coin.transform.DOScale(Vector3.one, 0.4f));
            _coinTween.Join(Coin.transform.DOMoveY(Coin.transform.position.y + 30f, 1f).SetEase(Ease.Linear));
            _coinTween.Join(_text.DOColor(CLEAR_COLOR, 0.5f).SetDelay(0.5f));
            _coinTween.Join(_image.DOColor(CLEAR_COLOR, 0.5f));
            _coinTween.Play();
        }

    }

    public void Reset()
    {
        CacheComponents();
        ClearAnim();
        if (Coin != null && _mainCanvas != null)
        {
            Coin.transform.SetParent(_mainCanvas.transform, false);
            Coin.gameObject.SetActive(false);
        }

        if (_text != null)
        {
            _text.color = _textColor;
        }

        if (_image != null)
        {
            _image.color = Color.white;
        }

        try
        {
            if (_meshRenderer != null)
            {
                // Reading Renderer.materials gives this renderer its own material instances, so
                // the colour reset touches only this fish.
                _meshRenderer.materials[0].color = Color.white;
            }
        }
        catch (System.Exception exc)
        {
            Debug.Log(exc.Message);
        }

        transform.position = new Vector3(100, 100);
	    transform.gameObject.SetActive(false);
    }

    /// <summary>
    /// A fish disabled from outside, such as by the pool, is also cleaned up and hidden.
    /// </summary>
    private void OnDisable()
    {
        Reset();
    }
}
