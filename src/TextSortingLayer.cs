/*
 * Each frame, copies the sorting layer of the cat's first renderer onto this mesh, so the text
 * draws on the same layer.
 */
using UnityEngine;

public class TextSortingLayer : MonoBehaviour {
    public Cat CatObject;

    void Update()
    {
        GetComponent<MeshRenderer>().sortingLayerID = CatObject.GetRenderer(0).sortingLayerID;
    }
}
