/*
 * Drives a tutorial hand pointer and a blinking image with DOTween: it places or tweens the hand
 * to a point, loops it between two points, and fades the image in and out. Positions given in
 * world coordinates are converted to screen points through MainCamera before being applied to
 * Hand. Each kind of animation is held in its own field, so a new call of that kind kills the
 * previous one. OnDestroy kills all three.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{
	public Camera MainCamera;
	public Transform Hand;
	public Image BlinkImage;

	private Sequence _blinkSequence;
	private Sequence _cycleSequence;
	private Tween _moveTween;


	public void SetPosition(Vector3 position, bool isWorldCoords = true)
	{
		gameObject.SetActive(true);

		var pos = position;
		if(isWorldCoords)
		{
			pos = MainCamera.WorldToScreenPoint(position);
		}
		Hand.position = pos;
	}

	public Vector3 GetPosition()
	{
		return Hand.transform.position;
	}


	public void Move(Vector3 position, Action onComplete = null, bool isWorldCoords = true)
	{
		gameObject.SetActive(true);

		StopMove();
		StopBlink();

		Vector3 pos = position;
		if(isWorldCoords)
		{
			pos = MainCamera.WorldToScreenPoint(position);
		}

		_moveTween = Hand.DOMove(pos, 1).OnComplete(()=>
		{
			if(onComplete != null) onComplete();
		});
	}

	public void Blink(int times = -1, Action onComplete = null)
	{
		gameObject.SetActive(true);
		StopBlink();

		// The default of -1 loops forever, so onComplete fires only for a finite count. Each loop
		// is a 0.5 s fade in followed by a 0.1 s fade out.
		_blinkSequence = DOTween.Sequence().SetLoops(times, LoopType.Restart).SetEase(Ease.Linear);
		_blinkSequence.Append(BlinkImage.DOFade(1, 0.5f));
		_blinkSequence.Append(BlinkImage.DOFade(0, 0.1f));

		if (onComplete != null)
		{
			_blinkSequence.OnComplete(() =>
			{
				onComplete();
			});
		}

	}

	public void StopBlink()
	{
		if (_blinkSequence != null)
		{
			_blinkSequence.Kill(false);
			_blinkSequence = null;
		}

		// Alpha is forced to zero even when no sequence was running, so the image is hidden after
		// any stop.
		BlinkImage.color = new Color(1, 1, 1, 0);
	}

	public void StopMove()
	{
		if (_moveTween != null)
		{
			_moveTween.Kill(false);
			_moveTween = null;
		}
	}

	public void CycleMove(Vector3 startPosition, Vector3 endPosition, bool isWorldCoords = true)
	{
		gameObject.SetActive(true);

		StopBlink();

		if (_cycleSequence != null)
		{
			_cycleSequence.Kill(false);
			_cycleSequence = null;
		}

		SetPosition(startPosition, isWorldCoords);

		// Casting to Vector2 drops z, so the cycle tweens target z = 0 even though SetPosition
		// keeps the screen point's z.
		var pos1 = (Vector2)startPosition;
		var pos2 = (Vector2)endPosition;

		if (isWorldCoords)
		{
			pos1 = (Vector2)MainCamera.WorldToScreenPoint(startPosition);
			pos2 = (Vector2)MainCamera.WorldToScreenPoint(endPosition);
		}

		// Loops forever: 0.5 s to the start point, then 0.5 s to the end point, then restart. Only
		// StopCycleMove, another CycleMove call or OnDestroy ends it.
		_cycleSequence = DOTween.Sequence().SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
		_cycleSequence.Append(Hand.DOMove(pos1, 0.5f));
		_cycleSequence.Append(Hand.DOMove(pos2, 0.5f));
		_cycleSequence.Play();
	}

	public void StopCycleMove()
	{
		if (_cycleSequence != null)
		{
			_cycleSequence.Kill(false);
			_cycleSequence = null;
		}
	}

	private void OnDestroy()
	{
		StopBlink();
		StopMove();

		if (_cycleSequence != null)
		{
			_cycleSequence.Kill(false);
			_cycleSequence = null;
		}
	}

	public void Hide()
	{
		StopBlink();
		// Hide stops only the blink; move and cycle tweens stay alive on the inactive object.
		gameObject.SetActive(false);
	}
}
