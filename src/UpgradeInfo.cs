/*
 * Upgrade asset holding the price of each level in coins or crystals. The current level comes from
 * a BaseProfile field for three of the types and from a PlayerPrefs key built from Title for the
 * rest. GetNextPrice, IsNextPriceIsCoins and CanBuy all read the entry at the current level.
 * GetProgressText shows the current value and the next one. MakeMagic applies the crate timer
 * where needed and logs an Amplitude event.
 */
using System.Collections.Generic;
using UnityEngine;
using Dordevel;

[CreateAssetMenu]
public class UpgradeInfo : ScriptableObject {
    public enum Logic {
        CrateTime,
        MoneyBox,
        CatInCrate,
        Magento
    }
    public Logic Type;
    public string Title = string.Empty;
    public string Desc = string.Empty;
    public Sprite Icon;

    public long[] PriceInCoins;
    public long[] PriceInCrystals;

    /// <summary>
    /// The coin price wins when it is positive, and a price of 0 means nothing is left to buy. For
    /// example, with coins {100, 0} and crystals {0, 5}, level 0 costs 100 coins, level 1 costs 5
    /// crystals and level 2 returns 0.
    /// </summary>
    public long GetNextPrice() {
        int lvl = GetCurrentLevel();
        if(lvl >= PriceInCoins.Length && lvl >= PriceInCrystals.Length) return 0;
        if(lvl < PriceInCoins.Length && PriceInCoins[lvl] > 0) return PriceInCoins[lvl];
        if(lvl < PriceInCrystals.Length && PriceInCrystals[lvl] > 0) return PriceInCrystals[lvl];
        return 0;
    }

    /// <summary>
    /// Defaults to coins when neither price is positive; CanBuy has already returned false in that
    /// case.
    /// </summary>
    public bool IsNextPriceIsCoins() {
        int lvl = GetCurrentLevel();
        if(lvl < PriceInCoins.Length && PriceInCoins[lvl] > 0) return true;
        if(lvl < PriceInCrystals.Length && PriceInCrystals[lvl] > 0) return false;
        return true;
    }

    /// <summary>
    /// A price of 0 never counts as affordable.
    /// </summary>
    public bool CanBuy(long coins, long crystals) {
        long price = GetNextPrice();
        if(price == 0) return false;
        if(IsNextPriceIsCoins()) return coins >= price;
        return crystals >= price;
    }

    public int GetCurrentLevel() {
        switch(Type)
        {
            case Logic.CrateTime:
                return BaseProfile.instance.upd1lvl;
            case Logic.MoneyBox:
                return BaseProfile.instance.upd3lvl;
            case Logic.CatInCrate:
                return BaseProfile.instance.upd4lvl;
            default:
                return PlayerPrefs.GetInt("!_Upgrade_" + Title + "_level", 0);
        }
    }

    /// <summary>
    /// The PlayerPrefs key is written for every type, but GetCurrentLevel reads it back only for
    /// types that have no BaseProfile field.
    /// </summary>
    public void SetCurrentLevel(int level) {
        switch(Type)
        {
            case Logic.CrateTime:
                BaseProfile.instance.upd1lvl = level;
                break;
            case Logic.MoneyBox:
                BaseProfile.instance.upd3lvl = level;
                break;
            case Logic.CatInCrate:
                BaseProfile.instance.upd4lvl = level;
                break;
        }
        PlayerPrefs.SetInt("!_Upgrade_" + Title + "_level", level);
    }

    /// <summary>
    /// For example, CrateTime at level 3 shows "7s -&gt; 6s", and MoneyBox at level 2 shows "3h
    /// -&gt; 3.5h", where the hours are (120 + level × 30) / 60.
    /// </summary>
    public string GetProgressText() {
        int lvl = GetCurrentLevel();

        switch(Type)
        {
            case Logic.CrateTime:
                if(GetNextPrice() > 0)
                    return string.Format("{0}s -> {1}s", 10 - lvl, 10 - lvl - 1);
                else
                    return string.Format("{0}s", 10 - lvl);

            case Logic.MoneyBox:
                if(GetNextPrice() > 0)
                    return string.Format("{0}h -> {1}h", (120 + lvl * 30) / 60f, (120 + (lvl + 1) * 30) / 60f);
                else
                    return string.Format("{0}h", (120 + lvl * 30) / 60f);

            // Displays the level plus 1, while Magento below displays the raw level.
            case Logic.CatInCrate:
                if(GetNextPrice() > 0)
                    return string.Format("{0} {1} -> {2} {3}",
                                         LocalizeText.FirstLetterToUpper(Localizator.s("lvl", SystemLanguage.Unknown)), GetCurrentLevel() + 1,
                                         LocalizeText.FirstLetterToUpper(Localizator.s("lvl", SystemLanguage.Unknown)), GetCurrentLevel() + 2);
                else
                    return string.Format("{0} {1}", LocalizeText.FirstLetterToUpper(Localizator.s("lvl", SystemLanguage.Unknown)), GetCurrentLevel() + 1);

            case Logic.Magento:
                if(GetNextPrice() > 0)
                    return string.Format("{0} {1} -> {2} {3}", LocalizeText.FirstLetterToUpper(Localizator.s("lvl", SystemLanguage.Unknown)), GetCurrentLevel(),
                                         LocalizeText.FirstLetterToUpper(Localizator.s("lvl", SystemLanguage.Unknown)), GetCurrentLevel() + 1);
                else
                    return string.Format("{0} {1}", LocalizeText.FirstLetterToUpper(Localizator.s("lvl", SystemLanguage.Unknown)), GetCurrentLevel());

            default: return string.Empty;
        }
    }

    /// <summary>
    /// The logged level is whatever GetCurrentLevel returns at the time of the call.
    /// </summary>
    public void MakeMagic(GameController gameController) {
        switch(Type)
        {
            case Logic.CrateTime:
                gameController.SetCrateAppearTime();
                Amplitude.Instance.logEvent("UpgradeCompleted", new Dictionary<string, object>() { { "item", "cratetime" },
                                                                                                   { "level", GetCurrentLevel() } });
                break;
            case Logic.MoneyBox:
                Amplitude.Instance.logEvent("UpgradeCompleted", new Dictionary<string, object>() { { "item", "autocollect" },
                                                                                                   { "level", GetCurrentLevel() } });
                break;
            case Logic.CatInCrate:
                Amplitude.Instance.logEvent("UpgradeCompleted", new Dictionary<string, object>() { { "item", "catincrate" },
                                                                                                   { "level", GetCurrentLevel() } });
                break;
            case Logic.Magento:
                Amplitude.Instance.logEvent("UpgradeCompleted", new Dictionary<string, object>() { { "item", "magento" },
                                                                                                   { "level", GetCurrentLevel() } });
                break;
        }
    }
}
