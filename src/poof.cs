using System.Collections;
using UnityEngine;

public class poof : MonoBehaviour
{
    private GameObject Sparks;
    private GameObject _parentToObjects;
    private Coroutine _sparkCoroutine;
    private GameController GameController;

    private void Awake()
    {
        GameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        _parentToObjects = GameObject.FindGameObjectWithTag("ParentToObjects");
    }

    /// <summary>
    /// Sparks is moved under the shared object parent each time this is enabled, then flies to the
    /// progress button; _parentToObjects is set in Awake, which runs before the first OnEnable.
    /// </summary>
    private void OnEnable()
    {
        Sparks = transform.GetChild(0).gameObject;
        Sparks.transform.SetParent(_parentToObjects.transform);
        _sparkCoroutine = StartCoroutine(SparksMove());
    }

    private IEnumerator SparksMove()
    {
        var spark = Sparks.GetComponentsInChildren<Spark>();
        for (int i = 0; i < spark.Length; i++)
        {
            spark[i].Move(GameController.ProgressButton.transform.position, () => {GameController.ProgressButton.GetComponent<ProgressAnim>().Anim();}, false);
            // Each spark starts 0.01 seconds after the last, so they fly to the progress button
            // one after another.
            yield return new WaitForSeconds(0.01f);
        }
    }
}
