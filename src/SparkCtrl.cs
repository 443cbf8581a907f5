/*
 * Removes the container in the first frame in which it has no children left.
 */
using UnityEngine;

public class SparkCtrl : MonoBehaviour {

    private void Update()
    {
        if(transform.childCount == 0)
        {
            Destroy(gameObject);
        }
    }
}
