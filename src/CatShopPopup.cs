/*
 * Runs the cat shop grid, where each child row sells the cat of the same index for coins, for
 * crystals, for a rewarded ad, or free when it is the offered cat. OnEnable reads the offer level
 * into _catLevel and calls FillTextFields, which rebuilds _shopElements through LoadInfo, fills
 * each row's texts and buttons through FillFieldsForCat, and, when an offer is active, moves the
 * offered row to the top. Each purchase handler first checks the crate layer through
 * GameController, then charges the player, spawns the cat through CallSpawn and redraws the grid.
 * Button index lvl is 0-based, while the BaseProfile purchase counters are 1-based (lvl + 1).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dordevel;

public class CatShopPopup : MonoBehaviour
{
    /// <summary>
    /// Crystal price for each cat, indexed by the 0-based cat index; its 30 entries cap the crystal
    /// price lookups used here.
    /// </summary>
    private readonly int[] _catCrystalPrices = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 7, 8, 8, 8, 8, 9, 9, 9, 9, 9, 10, 10, 10, 10, 10, 10 };
    public PopupController Popup;
    public GameObject Grid;
    public GameController GameController;
    /// <summary>
    /// Index of the offered cat, or 100 when there is no offer; every method here compares against
    /// 100 to pick the path without an offer.
    /// </summary>
    public int _catLevel;

    private ShopElem[] _shopElements;

    public ShopElem[] GetShopElements()
    {
        return _shopElements;
    }
    /// <summary>
    /// Picks the offer level only when OfferBuy is 1, then redraws, so the grid is rebuilt each
    /// time the popup is shown.
    /// </summary>
    void OnEnable()
    {
        if (BaseProfile.instance.OfferBuy == 1) _catLevel = BaseProfile.instance.offerLevelCat;
        else _catLevel = 100;

        FillTextFields(_catLevel);
    }
    /// <summary>
    /// Price is 560 × 2.8^level × 1.15^count, cut to long; e.g. level 1 with 2 already bought gives
    /// 560 × 2.8 × 1.3225 ≈ 2073.68, which becomes 2073.
    /// </summary>
    private long GetPriceForCat(int level, int count)
    {
        float price = 560;
        float k = 1.15f;
        float k2 = 2.8f;
        // The offered level costs nothing.
        if (level == _catLevel) price = 0;
        else {
            for (int i = 0; i < level; i++)
            {
                price *= k2;
            }
            for (int i = 0; i < count; i++)
            {
                price *= k;
            }
        }
        
        return (long)price;
    }

    /// <summary>
    /// Walks the grid children in order, hides the rows that are out of range, and wires the four
    /// buy buttons of each kept row to its index.
    /// </summary>
    private void LoadInfo(int catLevel)
    {
        List<ShopElem> shopElements = new List<ShopElem>();
        int num = 0;
        foreach (Transform tr in Grid.transform)
        {
            // Copied per iteration, so each lambda captures its own index and not the shared num.
            int finalId = num;
            if (_catLevel != 100)
            {
                // continue skips num++, so every later child is tested with the same num; once one
                // child is hidden here, all the children after it are hidden too.
                if (num > _catLevel && num >= BaseProfile.instance.catsOpened - 3)
                {
                    tr.gameObject.SetActive(false);
                    continue;
                }
            }
            else if (num >= GameController.CatSprites.Length)
            {
                tr.gameObject.SetActive(false);
                continue;
            }

            ShopElem shopElem = tr.GetComponent<ShopElem>();
            shopElements.Add(shopElem);
            shopElem.GetLogo().sprite = GameController.CatSprites[num];
            string catName = GameController.CatSprites[num].name;
            shopElem.GetTitle().text = Localizator.s(catName.ToLower(), SystemLanguage.Unknown);
            shopElem.SetAcetiveBuy();
            // LoadInfo runs on every refresh, so the old listeners are removed first; otherwise
            // each click would fire one extra time per earlier redraw.
            shopElem.GetGoldButton().onClick.RemoveAllListeners();
            shopElem.GetGoldButton().onClick.AddListener(() => { BuyCat(finalId); });

            shopElem.GetCrystalButton().onClick.RemoveAllListeners();
            shopElem.GetCrystalButton().onClick.AddListener(() => { BuyCrystallCat(finalId); });

            shopElem.GetAdsButton().onClick.RemoveAllListeners();
            shopElem.GetAdsButton().onClick.AddListener(() => { BuyAdCat(finalId); });

            shopElem.GetFreeButton().onClick.RemoveAllListeners();
            shopElem.GetFreeButton().onClick.AddListener(() => { FreeBuy(finalId); });
            num++;
        }

        _shopElements = shopElements.ToArray();
    }

    /// <summary>
    /// level is 1-based: Cat.CatCoins is read at level, while the coin and crystal prices use level
    /// - 1. The gold button is enabled only when coins cover the price for the stored purchase
    /// count.
    /// </summary>
    private void FillFieldsForCat(ShopElem element, int value, int level)
    {
        element.GetAmount().text = string.Format(Localizator.s("purchased", SystemLanguage.Unknown), value);
        element.GetProduce().text = string.Format(Localizator.s("produce", SystemLanguage.Unknown), GameController.FormatPrice((long)Cat.CatCoins[level]));
        element.GetPrice().text = GameController.FormatPrice(GetPriceForCat(level - 1, value));
        element.GetCrystalPrice().text = GameController.FormatPrice(_catCrystalPrices[level - 1]);
        element.GetGoldButton().interactable = BaseProfile.instance.coins >= GetPriceForCat(level - 1, BaseProfile.instance.GetCatPurchased(level));
        element.GetCrystalButton().interactable = BaseProfile.instance.crystalls >= _catCrystalPrices[level - 1];
    }

    /// <summary>
    /// currentAdCatId is 0 when no ad purchases are left, and since rows are matched against
    /// elementIndex + 1, 0 matches no row.
    /// </summary>
    public void FillTextFields(int lvl)
    {
        int currentAdCatId = BaseProfile.instance.allowedAdsCatCount <= 0 ? 0 : BaseProfile.instance.allowedAdsCatId;
        int maxLevelCatUpgrade = BaseProfile.instance.MaxLevelCatUpgrade;
        LoadInfo(lvl);
        int elementIndex = 0;
        // catNumber runs 4 ahead of elementIndex, so a row is shown once maxLvl reaches its index
        // + 4.
        int catNumber = 4;
        while (elementIndex < _shopElements.Length)
        {
            int maxLvl = 0;

            // An offer above the opened count sets the limit itself; otherwise the limit is
            // catsOpened plus any positive MaxLevelCatUpgrade.
            if (_catLevel > BaseProfile.instance.catsOpened && _catLevel != 100) maxLvl = _catLevel;
            else maxLvl = BaseProfile.instance.catsOpened + Mathf.Max(0, maxLevelCatUpgrade);



            // && binds tighter than ||, so row 0 is always shown. For example, with maxLvl 5, rows
            // 0 and 1 are shown (catNumber 4 and 5) and row 2 is hidden (catNumber 6).
            if (maxLvl >= catNumber && elementIndex < GameController.CatSprites.Length - 1 || elementIndex == 0)
            {
                _shopElements[elementIndex].gameObject.SetActive(true);
                FillFieldsForCat(_shopElements[elementIndex], BaseProfile.instance.GetCatPurchased(elementIndex + 1), elementIndex + 1);
                _shopElements[elementIndex].GetAttention().gameObject.SetActive(false);
                bool active = (DordevelLocator.getPlugin().IsRewardedVideoLoaded && currentAdCatId == elementIndex + 1);
                _shopElements[elementIndex].GetAdsButton().gameObject.SetActive(active);

            }
            else
            {
                _shopElements[elementIndex].gameObject.SetActive(false);
            }
            elementIndex++;
            catNumber++;
        }
        // With an offer active, the grid children are reordered so the offered row comes first and
        // the rest follow in their old order.
        if (_catLevel != 100)
        {

            // The children are copied out before DetachChildren, because after it the grid has
            // nothing left to enumerate.
            var transArray = new Transform[Grid.transform.childCount];

            for (int i = 0; i < Grid.transform.childCount; i++)
            {
                transArray[i] = Grid.transform.GetChild(i);
                transArray[i].gameObject.GetComponent<ShopElem>().SetAcetiveBuy();
            }

            Grid.transform.DetachChildren();

            _shopElements[_catLevel].gameObject.transform.SetParent(Grid.transform);
            _shopElements[_catLevel].gameObject.SetActive(true);

            FillFieldsForCat(_shopElements[_catLevel], BaseProfile.instance.GetCatPurchased(_catLevel + 1), _catLevel + 1);

            // The offered row shows only its free button, on an opaque background.
            _shopElements[_catLevel].SetAcetiveFree();
            for (int i = 0; i < transArray.Length; i++)
            {
                if (i != _catLevel)
                {
                    transArray[i].gameObject.transform.SetParent(Grid.transform);
                    if (i < _shopElements.Length)
                    {
                        _shopElements[i].gameObject.SetActive(true);
                        FillFieldsForCat(_shopElements[i], BaseProfile.instance.GetCatPurchased(i + 1), i + 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns the cat at a random point inside a fixed rectangle at z -100, then redraws so prices
    /// and button states reflect the new balances.
    /// </summary>
    private void CallSpawn(int catSpawnLevel)
    {
        GameController.SetScore();
        float x = UnityEngine.Random.Range(-2.15f, 1.84f);
        float y = UnityEngine.Random.Range(-1.88f, 3.48f);
        GameController.SpawnCat(new Vector3(x, y, -100), catSpawnLevel, false, false, false);
        FillTextFields(_catLevel);
    }
    public void FreeBuy(int lvl)
    {
        // Six cat levels share one crate layer: lvl 0–5 gives layer 0, 6–11 gives layer 1, and 13
        // gives layer 2.
        int layer = Mathf.FloorToInt(lvl / 6f);
        if (CheckBuyPossibility(layer))
        {
            GameController.buttonClick.Play();
            GameController.shopBuy.Play();
            CallSpawn(lvl);
        }
        else
        {
            Popup.Show(Localizator.s("box_full", SystemLanguage.Unknown));
        }

    }
    public void BuyCrystallCat(int lvl)
    {
        int layer = Mathf.FloorToInt(lvl / 6f);
        if (CheckBuyPossibility(layer))
        {
            // The offered cat is spawned without taking any crystals.
            if (lvl == _catLevel)
            {
                GameController.buttonClick.Play();
                GameController.shopBuy.Play();
                CallSpawn(lvl);
            }
            else
            {
                // The length check keeps lvl inside the 30-entry price table before it is read.
                if (lvl < _catCrystalPrices.Length && BaseProfile.instance.crystalls >= _catCrystalPrices[lvl])
                {
                    GameController.buttonClick.Play();
                    GameController.shopBuy.Play();
                    if (lvl != 100) BaseProfile.instance.crystalls -= _catCrystalPrices[lvl];
                    CallSpawn(lvl);
                }
                else
                {
                    // Passing a callback makes the popup show its cancel button; confirming opens
                    // the crystal shop and closes this one.
                    Popup.Show(Localizator.s("not_enough_crystals_buy", SystemLanguage.Unknown), () =>
                    {
                    GameController.OpenCrystalShop();
                    GameController.CloseCatShop();
                });
                    GameController.catPickUp.Play();
                }
            }
        }
        else
        {
            Popup.Show(Localizator.s("box_full", SystemLanguage.Unknown));
        }

    }

    public void BuyAdCat(int lvl)
    {
        if (!CheckBuyPossibility(Mathf.FloorToInt(lvl / 6f)))
        {
            Popup.Show(Localizator.s("box_full", SystemLanguage.Unknown));
            return;
        }
        // The allowance is reduced before the ad plays, whatever the ad result; the cat is spawned
        // only when the callback reports success.
        BaseProfile.instance.allowedAdsCatCount -= 1;
        DordevelLocator.getPlugin().ShowRewardedVideoAd((result) =>
        {
            if (result)
            {
                CallSpawn(lvl);
                FillTextFields(_catLevel);
            }
        });
    }

    private bool CheckBuyPossibility(int layer) => GameController.CanCreateCatForLayer(layer);

    public void BuyCat(int id)
    {
        int layer = Mathf.FloorToInt(id / 6f);

        if (CheckBuyPossibility(layer))
        {
            // The price uses the 0-based id and the purchase count stored under id + 1. The count
            // is raised after charging, so the next price is 1.15 times higher.
            if (BaseProfile.instance.coins >= GetPriceForCat(id, BaseProfile.instance.GetCatPurchased(id + 1)))
            {
                GameController.buttonClick.Play();
                GameController.shopBuy.Play();
                BaseProfile.instance.coins -= GetPriceForCat(id, BaseProfile.instance.GetCatPurchased(id + 1));
                BaseProfile.instance.SetCatPurchased(id + 1, BaseProfile.instance.GetCatPurchased(id + 1) + 1);
                CallSpawn(id);
            }
            else
            {
                Popup.Show(Localizator.s("not_enough_coins", SystemLanguage.Unknown));
                GameController.catPickUp.Play();
            }
        }
        else
        {
            Popup.Show(Localizator.s("box_full", SystemLanguage.Unknown));
        }
    }
}
