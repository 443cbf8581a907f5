/*
 * Fills an offer popup with a cat sprite and caption; Close just hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfferScript : MonoBehaviour
{

    public Image CatImage;
    public Text CatText;

    public void SetOffer(Sprite catSprite, string catText)
    {
        CatImage.sprite = catSprite;
        CatText.text = catText;
    }

    public void Close()
    {
	    gameObject.SetActive(false);
    }
}
