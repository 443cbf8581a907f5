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
        Sparks = transform.GetChild(0).gameObject;
    }

    /// <summary>
    /// Sparks is moved under the shared object parent each time this is enabled, then flies to the
    /// progress button; Sparks and _parentToObjects are set in Awake, which runs before the first
    /// OnEnable, so a later enable finds the same Sparks though it is no longer a child.
    /// </summary>
    private void OnEnable()
    {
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
