using UnityEngine;
using UnityEngine.UI;
using Dordevel;

/// <summary>
/// The upgrade shop. Row i shows Upgrades[i] in TitleTexts[i], ProgressTexts[i] and PriceTexts[i],
/// and its button calls Buy(i). It also grants the x2 coin multiplier.
/// </summary>
public class UpgradeShopPopup : MonoBehaviour
{
    /// <summary>
    /// How long the x2 coin multiplier lasts, in seconds.
    /// </summary>
    private const long MultiplierSeconds = 30 * 60;

    public GameController GameController;
    public UICanvasController CanvasController;
    public UpgradeInfo[] Upgrades;
    public Text[] TitleTexts;
    public Text[] ProgressTexts;
    public Text[] PriceTexts;

    /// <summary>
    /// The first upgrade's price, where the tutorial hand points.
    /// </summary>
    public Text Price1Text
    {
        get { return PriceTexts[0]; }
    }

    private void OnEnable()
    {
        RefreshTexts();
    }

    public void Buy(int index)
    {
        UpgradeInfo upgrade = Upgrades[index];
        long price = upgrade.GetNextPrice();
        // A zero price means the upgrade is at its last level.
        if (price == 0)
        {
            return;
        }

        if (upgrade.CanBuy(BaseProfile.instance.coins, BaseProfile.instance.crystalls))
        {
            if (upgrade.IsNextPriceIsCoins())
            {
                BaseProfile.instance.coins -= price;
            }
            else
            {
                BaseProfile.instance.crystalls -= (int) price;
            }

            upgrade.SetCurrentLevel(upgrade.GetCurrentLevel() + 1);
            upgrade.MakeMagic(GameController);
            GameController.SetScore();
            RefreshTexts();
        }
        else
        {
            GameController.Popup.Show(Localizator.s(upgrade.IsNextPriceIsCoins() ? "not_enough_coins" : "not_enough_crystals_buy"));
        }
    }

    /// <summary>
    /// Turns the x2 coin multiplier on for MultiplierSeconds from now.
    /// </summary>
    public void SucessUpg2(bool paid)
    {
        MultiplierTimer.EndTime = GameController.GetCurrentTime() + MultiplierSeconds;
        TurnMultiplierOn();
    }

    /// <summary>
    /// At start: the multiplier comes back on while its saved end time is still ahead.
    /// </summary>
    public void CheckTimer()
    {
        if (MultiplierTimer.EndTime > GameController.GetCurrentTime())
        {
            TurnMultiplierOn();
        }
    }

    private void TurnMultiplierOn()
    {
        GameController.isMultiplierScore = true;
        CanvasController.MultiplierIcon.SetActive(true);
    }

    private void RefreshTexts()
    {
        for (int i = 0; i < Upgrades.Length; i++)
        {
            long price = Upgrades[i].GetNextPrice();
            TitleTexts[i].text = Upgrades[i].Title;
            ProgressTexts[i].text = Upgrades[i].GetProgressText();
            PriceTexts[i].text = price > 0 ? GameController.FormatPrice(price) : string.Empty;
        }
    }
}
