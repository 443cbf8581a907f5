using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;

/// <summary>
/// The cat catalogue: one entry per cat sprite under Container. An entry is a copy of EntryPrefab,
/// whose own Image shows the cat and whose first child's Text shows its name.
/// </summary>
public class WikiController : MonoBehaviour
{
    public GameController GameController;
    public Transform Container;
    public GameObject EntryPrefab;
    public bool ButtonsInit;

    private readonly List<Image> _images = new List<Image>();
    private readonly List<Text> _names = new List<Text>();

    public void Init()
    {
        if (ButtonsInit)
        {
            return;
        }

        ButtonsInit = true;
        for (int i = 0; i < GameController.CatSprites.Length; i++)
        {
            GameObject entry = Instantiate(EntryPrefab);
            entry.transform.SetParent(Container, false);
            _images.Add(entry.GetComponent<Image>());
            _names.Add(entry.transform.GetChild(0).GetComponent<Text>());
        }

        ReSpawn(BaseProfile.instance.catsOpened);
    }

    /// <summary>
    /// Entries 0 to min(level, catsOpened) are open; the rest show a black shape and no name.
    /// </summary>
    public void ReSpawn(int level)
    {
        int opened = Mathf.Min(level, BaseProfile.instance.catsOpened);
        for (int i = 0; i < _images.Count; i++)
        {
            Sprite sprite = GameController.CatSprites[i];
            _images[i].sprite = sprite;
            if (i <= opened)
            {
                _images[i].color = Color.white;
                _names[i].text = Localizator.s(sprite.name.ToLower());
            }
            else
            {
                _images[i].color = Color.black;
                _names[i].text = "???";
            }
        }
    }

    public void Close()
    {
        GameController.Blur.enabled = false;
        gameObject.SetActive(false);
    }
}
