using System.Globalization;
using UnityEngine;

/// <summary>
/// The saved player profile. It holds no values itself: every member reads or writes PlayerPrefs
/// under its own name, so a fresh PlayerPrefs is seen at once. Longs are stored as strings.
/// </summary>
public class BaseProfile
{
    private static readonly BaseProfile _instance = new BaseProfile();

    public static BaseProfile instance
    {
        get { return _instance; }
    }

    public int sessionsCount
    {
        get { return PlayerPrefs.GetInt("sessionsCount", 0); }
        set { PlayerPrefs.SetInt("sessionsCount", value); }
    }

    /// <summary>
    /// 1 on a new profile, until the tutorial starts.
    /// </summary>
    public int firstLaunch
    {
        get { return PlayerPrefs.GetInt("firstLaunch", 1); }
        set { PlayerPrefs.SetInt("firstLaunch", value); }
    }

    public int catsOpened
    {
        get { return PlayerPrefs.GetInt("catsOpened", 0); }
        set { PlayerPrefs.SetInt("catsOpened", value); }
    }

    public int isTransitionOpen
    {
        get { return PlayerPrefs.GetInt("isTransitionOpen", 0); }
        set { PlayerPrefs.SetInt("isTransitionOpen", value); }
    }

    public int UniverseLevel
    {
        get { return PlayerPrefs.GetInt("UniverseLevel", 0); }
        set { PlayerPrefs.SetInt("UniverseLevel", value); }
    }

    public int MaxLevelCatUpgrade
    {
        get { return PlayerPrefs.GetInt("MaxLevelCatUpgrade", 0); }
        set { PlayerPrefs.SetInt("MaxLevelCatUpgrade", value); }
    }

    public int upd1lvl
    {
        get { return PlayerPrefs.GetInt("upd1lvl", 0); }
        set { PlayerPrefs.SetInt("upd1lvl", value); }
    }

    public int upd3lvl
    {
        get { return PlayerPrefs.GetInt("upd3lvl", 0); }
        set { PlayerPrefs.SetInt("upd3lvl", value); }
    }

    public int upd4lvl
    {
        get { return PlayerPrefs.GetInt("upd4lvl", 0); }
        set { PlayerPrefs.SetInt("upd4lvl", value); }
    }

    public int crystalls
    {
        get { return PlayerPrefs.GetInt("crystalls", 0); }
        set { PlayerPrefs.SetInt("crystalls", value); }
    }

    public int cps
    {
        get { return PlayerPrefs.GetInt("cps", 0); }
        set { PlayerPrefs.SetInt("cps", value); }
    }

    public int OfferBuy
    {
        get { return PlayerPrefs.GetInt("OfferBuy", 0); }
        set { PlayerPrefs.SetInt("OfferBuy", value); }
    }

    public int OfferActive
    {
        get { return PlayerPrefs.GetInt("OfferActive", 0); }
        set { PlayerPrefs.SetInt("OfferActive", value); }
    }

    public int offerLevelCat
    {
        get { return PlayerPrefs.GetInt("offerLevelCat", 0); }
        set { PlayerPrefs.SetInt("offerLevelCat", value); }
    }

    public int maxLevelCat
    {
        get { return PlayerPrefs.GetInt("maxLevelCat", 0); }
        set { PlayerPrefs.SetInt("maxLevelCat", value); }
    }

    public int allowedAdsCatCount
    {
        get { return PlayerPrefs.GetInt("allowedAdsCatCount", 0); }
        set { PlayerPrefs.SetInt("allowedAdsCatCount", value); }
    }

    /// <summary>
    /// One-based id of the cat the shop gives for a watched ad.
    /// </summary>
    public int allowedAdsCatId
    {
        get { return PlayerPrefs.GetInt("allowedAdsCatId", 0); }
        set { PlayerPrefs.SetInt("allowedAdsCatId", value); }
    }

    public long coins
    {
        get { return GetLong("coins"); }
        set { SetLong("coins", value); }
    }

    public long lastTimestamp
    {
        get { return GetLong("lastTimestamp"); }
        set { SetLong("lastTimestamp", value); }
    }

    public long lastCrateGeneratedTimestamp
    {
        get { return GetLong("lastCrateGeneratedTimestamp"); }
        set { SetLong("lastCrateGeneratedTimestamp", value); }
    }

    public float playerAppStartVersion
    {
        get { return PlayerPrefs.GetFloat("playerAppStartVersion", 0); }
        set { PlayerPrefs.SetFloat("playerAppStartVersion", value); }
    }

    public float OpenCatsProgress
    {
        get { return PlayerPrefs.GetFloat("OpenCatsProgress", 0); }
        set { PlayerPrefs.SetFloat("OpenCatsProgress", value); }
    }

    public bool soundEnabled
    {
        get { return PlayerPrefs.GetInt("soundEnabled", 1) == 1; }
        set { PlayerPrefs.SetInt("soundEnabled", value ? 1 : 0); }
    }

    public bool musicEnabled
    {
        get { return PlayerPrefs.GetInt("musicEnabled", 1) == 1; }
        set { PlayerPrefs.SetInt("musicEnabled", value ? 1 : 0); }
    }

    /// <summary>
    /// Cats of one-based id catId standing in the game.
    /// </summary>
    public int GetCatAtGame(int catId)
    {
        return PlayerPrefs.GetInt("catAtGame" + catId, 0);
    }

    public void SetCatAtGame(int catId, int count)
    {
        PlayerPrefs.SetInt("catAtGame" + catId, count);
    }

    /// <summary>
    /// Unopened crates of one-based id catId in the game.
    /// </summary>
    public int GetCrateAtGame(int catId)
    {
        return PlayerPrefs.GetInt("crateAtGame" + catId, 0);
    }

    public void SetCrateAtGame(int catId, int count)
    {
        PlayerPrefs.SetInt("crateAtGame" + catId, count);
    }

    /// <summary>
    /// Cats of one-based id catId bought for coins in the shop.
    /// </summary>
    public int GetCatPurchased(int catId)
    {
        return PlayerPrefs.GetInt("catPurchased" + catId, 0);
    }

    public void SetCatPurchased(int catId, int count)
    {
        PlayerPrefs.SetInt("catPurchased" + catId, count);
    }

    /// <summary>
    /// Run once a session: one ad cat is allowed, the highest the shop sells (catsOpened - 3,
    /// one-based, at least 1).
    /// </summary>
    public void CheckProgress()
    {
        allowedAdsCatId = Mathf.Max(1, catsOpened - 3);
        allowedAdsCatCount = 1;
    }

    public void forceSave()
    {
        PlayerPrefs.Save();
    }

    private long GetLong(string key)
    {
        return long.Parse(PlayerPrefs.GetString(key, "0"), CultureInfo.InvariantCulture);
    }

    private void SetLong(string key, long value)
    {
        PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
