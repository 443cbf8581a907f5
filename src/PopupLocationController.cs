/*
 * Turns on the blur and fills the location popup with the number of cats required and the sprite
 * for the given location index.
 */
using UnityEngine;
using UnityEngine.UI;
using Dordevel;

public class PopupLocationController : MonoBehaviour {
    public Image LocationImage;
    public Text NeedCatsText;

    public Sprite[] LocationSprites;

    public GameController Game;

	public void Show (int needCatCount, int locationNumber) {
        Game.Blur.enabled = true;
        NeedCatsText.text = string.Format(Localizator.s("needcats", SystemLanguage.Unknown),needCatCount);
        LocationImage.sprite = LocationSprites[locationNumber];		
	}
}
