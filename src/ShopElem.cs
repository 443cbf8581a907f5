/*
 * Row view for the cat shop that reaches its parts purely by child index. Child 0 holds the logo
 * and the attention mark, then 1 is the title, 2 the produce text, 3 the amount, 4 and 5 the gold
 * and crystal buttons with their price texts, 6 the ad button and 7 the free button. Reordering
 * the prefab's children breaks every getter.
 */
using UnityEngine;
using UnityEngine.UI;
public class ShopElem : MonoBehaviour
{
    public Image GetLogo()
    {
        return transform.GetChild(0).GetChild(0).GetComponent<Image>();
    }

    public Image GetAttention()
    {
        return transform.GetChild(0).GetChild(1).GetComponent<Image>();
    }
    public Text GetTitle()
    {
        return transform.GetChild(1).GetComponent<Text>();
    }
    public Text GetAmount()
    {
        return transform.GetChild(3).GetComponent<Text>();
    }

    public Text GetProduce()
    {
        return transform.GetChild(2).GetComponent<Text>();
    }

    public Text GetPrice()
    {
        return transform.GetChild(4).GetComponentInChildren<Text>();
    }
    public Text GetCrystalPrice()
    {
        return transform.GetChild(5).GetComponentInChildren<Text>();
    }
    public Button GetGoldButton()
    {
        return transform.GetChild(4).GetComponent<Button>();
    }
    public Button GetCrystalButton()
    {
        return transform.GetChild(5).GetComponent<Button>();
    }
    public Button GetAdsButton()
    {
        return transform.GetChild(6).GetComponent<Button>();
    }
    public Button GetFreeButton()
    {
        return transform.GetChild(7).GetComponent<Button>();
    }

    /// <summary>
    /// Hides the amount, price and ad children, shows the free button, and makes the row background
    /// opaque white.
    /// </summary>
    public void SetAcetiveFree()
    {
        transform.GetChild(5).gameObject.SetActive(false);
        transform.GetChild(4).gameObject.SetActive(false);
        transform.GetChild(3).gameObject.SetActive(false);
        transform.GetChild(6).gameObject.SetActive(false);
        transform.GetChild(7).gameObject.SetActive(true);
        GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// Reverses the free layout but leaves the ad button (child 6) as it is, so its visibility is
    /// set by the shop alone.
    /// </summary>
    public void SetAcetiveBuy()
    {
        transform.GetChild(5).gameObject.SetActive(true);
        transform.GetChild(4).gameObject.SetActive(true);
        transform.GetChild(3).gameObject.SetActive(true);
        transform.GetChild(7).gameObject.SetActive(false);
        GetComponent<Image>().color = new Color(1, 1, 1, 0);
    }
}
