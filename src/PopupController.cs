/*
 * Modal message box. Show turns on the game blur and stores an optional confirm action, showing
 * the cancel button only when one is given. It fades the background to 0.85 alpha and slides the
 * panel down from y 700. Hide is ignored for one second after Show. OnClick closes the popup and
 * then runs the stored action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PopupController : MonoBehaviour {
	public Text Label;
	public Image Background;
	public RectTransform Panel;

	private Action _onPositiveClick;
	public GameObject CancelButton;
	public GameController GameController;

	public virtual void Show(string text, Action onPositiveClick = null) {
		GameController.Blur.enabled = true;
		_onPositiveClick = onPositiveClick;
		CancelButton.SetActive(_onPositiveClick != null);
		this.gameObject.SetActive(true);
		this.Label.text = text;
		Background.color = new Color(0, 0, 0, 0);
		Background.DOFade(0.85f, 0.85f);
		Panel.anchoredPosition = new Vector2(0, 700);
		Panel.DOAnchorPos (Vector2.zero, 0.5f).SetEase (Ease.OutBack).Play ();
		_timeShown = Time.time;
	}

	public virtual void Hide() {
		if(Time.time - _timeShown < 1f) {
			return;
		}
		GameController.Blur.enabled = false;
		this.gameObject.SetActive(false);
	}
	private float _timeShown;
	public void OnClick() {
		GameController.Blur.enabled = false;
		this.gameObject.SetActive(false);
		if(_onPositiveClick != null)
			_onPositiveClick();
	}
}
