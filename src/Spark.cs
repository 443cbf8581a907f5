/*
 * Flying particle. Move activates it, tweens it to a random point within one unit in x and y at z
 * 1 over 0.5 s, then follows a path to the target over 1 s. Only when a callback is given is it
 * run and the object destroyed.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class Spark : MonoBehaviour {
	private Tween _moveTween;
	private Camera _mainCamera;
	private Vector3 _randomPoint;


	private void OnEnable()
	{
		_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		GameController = GameObject.FindGameObjectWithTag ("GameController").GetComponent<GameController> ();
	}

	private void MoveToRandom()
	{
		_randomPoint = new Vector3(UnityEngine.Random.Range(transform.position.x - 1f, transform.position.x + 1f), UnityEngine.Random.Range (transform.position.y - 1f, transform.position.y + 1f), 1);
	}
	GameController GameController;
	public void Move(Vector3 position, Action onComplete = null, bool isWorldCoords = true)
    {
        gameObject.SetActive(true);
        Vector3[] target = new Vector3[] { position };
		MoveToRandom ();
		transform.DOMove (_randomPoint, 0.5f).OnComplete (delegate{
			_moveTween = transform.DOPath(target, 1, PathType.CatmullRom, PathMode.TopDown2D, 10).OnComplete(() =>
			{
				if (onComplete != null)
				{
					onComplete();
					Destroy(gameObject);
				}
			});
		});
	}
}
