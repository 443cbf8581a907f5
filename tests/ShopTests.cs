/*
 * Drives the game through Player and checks the cat shop's coin, crystal and rewarded-ad
 * purchases, the upgrade shop and its effects, the ad multiplier, interstitials, the magnet, the
 * crystal shop's guards and the special offer. Each test starts a save with Player.StartPlaying or
 * StartWith and edits Player.Profile fields directly. It calls Player.Restart when a change must
 * be read at load, then acts through Player.Do command strings such as "click Name" or "wait
 * seconds". Assertions read both the profile and the live scene by object name, so renamed buttons
 * break them. Static switches changed by a test are put back in finally blocks.
 */
using System.IO;
using System.Linq;
using Dordevel;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// A save past the tutorial with catsOpened set and cats of the given levels, started again.
    /// </summary>
    private static void StartWith(int catsOpened, params int[] catLevels)
    {
        Player.StartPlaying();
        Player.Profile.catsOpened = catsOpened;
        // Profile cat slots are one-based by level, so level 0 goes into slot 1 and Player.Cats(0)
        // then sees it. Each listed level adds one cat to what the save holds, and the start's
        // level-0 cat is not cleared here. Restart rebuilds the scene from the edited profile.
        foreach (var level in catLevels) Player.Profile.SetCatAtGame(level + 1, Player.Profile.GetCatAtGame(level + 1) + 1);
        Player.Restart();
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so a button that exists but is hidden counts as
    /// not shown.
    /// </summary>
    private static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>
    /// Rows are one-based, matching the CatRow names and the BuyCoins, BuyCrystals and BuyAd
    /// suffixes.
    /// </summary>
    private static string PriceText(int row) => GameObject.Find("CatRow" + row).GetComponent<ShopElem>().GetPrice().text;

    private static string PopupText() => Player.Game.Popup.Label.text;

    [Fact]
    public void CatShopSellsCatsForCoinsFifteenPercentDearerEachAndForCrystals()
    {
        Player.StartPlaying();
        Player.Profile.coins = 5000;
        Player.Do("debug Add 1000 Crystals", "click CatShopButton");
        // The first row starts at 560. Buying at it leaves 5000 - 560 = 4440, and the next price
        // is 560 × 1.15 = 644.
        Assert.Equal("560", PriceText(1));

        Player.Do("click BuyCoins1");
        Assert.Equal(4440, Player.Profile.coins);
        Assert.Equal("644", PriceText(1));
        Player.Do("click BuyCoins1");
        Assert.Equal(4440 - 644, Player.Profile.coins);
        // Both coin buys are counted in the purchase count that drives the 15% steps.
        Assert.Equal(2, Player.Profile.GetCatPurchased(1));

        Player.Do("click BuyCrystals1");
        Assert.Equal(999, Player.Profile.crystalls);
        Assert.Equal(4440 - 644, Player.Profile.coins);
        // Four level-0 cats: the save's starting one plus two bought for coins and one for a
        // crystal.
        Assert.Equal(4, Player.Cats(0).Length);
    }

    [Theory]
    [InlineData(5, 2, 2, 2073, "2.38K")]
    [InlineData(7, 4, 1, 14137, "16.26K")]
    public void CatPriceIsTheLevelFactorTimesFifteenPercentPerCatBought(int catsOpened, int row, int bought, long price, string next)
    {
        StartWith(catsOpened);
        Player.Profile.SetCatPurchased(row, bought);
        Player.Profile.coins = 100000;
        Player.Do("click CatShopButton");

        // Row 2 with two bought charges 2073, and the next price is 2073 × 1.15 ≈ 2384, shown as
        // "2.38K". Row 4 with one bought charges 14137, and the next is ≈ 16258, shown rounded as
        // "16.26K".
        Player.Do("click BuyCoins" + row);

        Assert.Equal(100000 - price, Player.Profile.coins);
        // Row r sells cats of level r - 1, and StartWith added none there, so exactly one appears.
        Assert.Single(Player.Cats(row - 1));
        Assert.Equal(next, PriceText(row));
    }

    [Fact]
    public void OfferedCatIsFreeAndFirstInTheCatShop()
    {
        Player.StartPlaying();
        // With OfferBuy at 1, the offered cat is level 2, which row 3 sells.
        Player.Profile.OfferBuy = 1;
        Player.Profile.offerLevelCat = 2;
        Player.Profile.coins = 5000;
        Player.Do("click CatShopButton");

        var grid = Player.Game.catShopScrollRect.transform.GetChild(0);
        // Only active rows are compared. The offered row moves to the front, and its coin button
        // gives way to a free one.
        Assert.Equal(new[] { "CatRow3", "CatRow1", "CatRow2" }, grid.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        Assert.True(Shown("BuyFree3"));
        Assert.False(Shown("BuyCoins3"));
        Player.Do("click BuyFree3");

        Assert.Single(Player.Cats(2));
        Assert.Equal(5000, Player.Profile.coins);
    }

    [Fact]
    public void RewardedAdCatIsTheOneSetAtStartAndGivenOnce()
    {
        // With six cats opened, the start sets the ad cat to id 3, and the rows before it show no
        // ad button.
        StartWith(6);
        Player.Do("click CatShopButton");
        Assert.Equal(3, Player.Profile.allowedAdsCatId);
        Assert.False(Shown("BuyAd1"));
        Assert.False(Shown("BuyAd2"));

        Player.Do("click BuyAd3");

        Assert.Single(Player.Cats(2));
        // Coins stay at the fresh save's 0, and the ad button goes away once used.
        Assert.Equal(0, Player.Profile.coins);
        Assert.False(Shown("BuyAd3"));
    }

    [Fact]
    public void FullBoxRefusesAShopCat()
    {
        Player.StartPlaying();
        // Sixteen level-0 cats fill the box, and Restart places them in the scene.
        Player.Profile.SetCatAtGame(1, 16);
        Player.Restart();
        Player.Profile.coins = 5000;

        Player.Do("click CatShopButton", "click BuyCoins1");

        // The refused buy records no purchase and adds no cat.
        Assert.Equal("The box is full! Merge some cats first", PopupText());
        Assert.Equal(0, Player.Profile.GetCatPurchased(1));
        Assert.Equal(16, Player.Cats(0).Length);

        // The ad route is refused as well: a popup is up, the ad allowance stays at 1 and the box
        // still holds 16 cats.
        Player.Do("click PopupOk", "click BuyAd1");
        Assert.True(Shown("Popup"));
        Assert.Equal(1, Player.Profile.allowedAdsCatCount);
        Assert.Equal(16, Player.Cats(0).Length);
    }

    [Fact]
    public void MissingCoinsOrCrystalsShowTheirPopupsAndTheCrystalOneLeadsToTheCrystalShop()
    {
        Player.StartPlaying();
        Player.Profile.coins = 600;
        Player.Profile.crystalls = 1;
        Player.Do("click CatShopButton");
        // The balances drop only after the shop is open, so the click meets the shortfall. 500 is
        // below row 1's 560, and 0 is below any crystal price.
        Player.Profile.coins = 500;
        Player.Profile.crystalls = 0;

        Player.Do("click BuyCoins1");
        Assert.Equal("Not enough coins", PopupText());
        // PopupOk dismisses the coins popup before the crystal button is tried.
        Player.Do("click PopupOk", "click BuyCrystals1");
        Assert.Equal("Not enough crystals. Buy more?", PopupText());
        Assert.Single(Player.Cats(0));

        // On the crystal popup, OK leads to the crystal shop and closes the cat shop.
        Player.Do("click PopupOk");
        Assert.True(Shown("CrystalShopPopup"));
        Assert.False(Shown("CatShopPopup"));
    }

    [Fact]
    public void UpgradeShopBuysAndAppliesEachUpgrade()
    {
        // Three level-0 cats, so the magnet bought below has one pair to merge and one cat left
        // over.
        StartWith(3, 0, 0);
        Player.Profile.coins = 10000;
        Player.Do("click UpgradeShopButton");
        // FindObjectOfType finds only active objects, so the popup is taken while open and its
        // texts are read after UpgradeClose.
        var shop = Object.FindObjectOfType<UpgradeShopPopup>();

        Player.Do("click UpgradeBuy1", "click UpgradeBuy2", "click UpgradeBuy3", "click UpgradeBuy4", "click UpgradeClose");

        // Each of the four upgrades is bought once, at 500, 1000, 3000 and 1000 coins.
        Assert.Equal(10000 - 500 - 1000 - 3000 - 1000, Player.Profile.coins);
        Assert.Equal(new[] { "9s -> 8s", "2.5h -> 3h", "Level 2 -> Level 3", "Level 1 -> Level 2" }, shop.ProgressTexts.Select(t => t.text));
        Assert.Equal(new[] { "2.00K", "5.00K", "30.00K", "10.00K" }, shop.PriceTexts.Select(t => t.text));
        // The upgraded crate time is 9 s: there is no crate at 8.6 s and one by 9.1 s.
        Player.Do("wait 8.6");
        Assert.Empty(Player.Crates());
        Player.Do("wait 0.5");
        Assert.Equal(1, Assert.Single(Player.Crates()).Level);

        Player.Do("click MagnetoButton", "wait 2");
        Assert.Single(Player.Cats(1));

        Player.Profile.cps = 10;
        Player.Profile.lastTimestamp = GameController.GetCurrentTime() - 4 * 3600;
        var coins = Player.Profile.coins;
        Player.Restart();
        // cps is 10 and the player was away four hours, but offline pay is capped at the upgraded
        // 2.5 h: 150 min × 60 s × 10 = 90000 coins.
        Assert.Equal(coins + 150 * 60 * 10, Player.Profile.coins);
    }

    [Fact]
    public void UpgradeShopChargesCrystalsForACrystalLevelAndStopsAtTheEndOfTheTable()
    {
        StartWith(3);
        // Level 4 of the first upgrade is priced in crystals, so the 100000 coins do not help.
        Player.Profile.upd1lvl = 4;
        Player.Profile.coins = 100000;
        Player.Do("click UpgradeShopButton", "click UpgradeBuy1");
        Assert.Equal("Not enough crystals. Buy more?", PopupText());

        // The first buy after the top-up takes the last level. The second finds the table's end
        // and charges nothing.
        Player.Do("click PopupOk", "debug Add 1000 Crystals", "click UpgradeBuy1", "click UpgradeBuy1");

        Assert.Equal("5s", Object.FindObjectOfType<UpgradeShopPopup>().ProgressTexts[0].text);
        // 1000 - 990 = 10 crystals, one price paid, and the coins are untouched.
        Assert.Equal(990, Player.Profile.crystalls);
        Assert.Equal(100000, Player.Profile.coins);
        Assert.Equal(5, Player.Profile.upd1lvl);
    }

    /// <summary>
    /// Level 2 has a price in both tables: the coin one wins. Level 3 is past both tables.
    /// </summary>
    [Theory]
    [InlineData(0, 50, 1000, 100, true, false)]
    [InlineData(1, 1000, 4, 5, false, false)]
    [InlineData(2, 300, 0, 300, true, true)]
    [InlineData(3, 1000000, 1000, 0, true, false)]
    public void UpgradePriceTakesCoinsBeforeCrystalsAndEndsWithTheTable(int level, long coins, long crystals, long price, bool inCoins, bool canBuy)
    {
        Player.StartPlaying();
        var upgrade = ScriptableObject.CreateInstance<UpgradeInfo>();
        upgrade.Type = UpgradeInfo.Logic.CrateTime;
        upgrade.PriceInCoins = new long[] { 100, 0, 300 };
        upgrade.PriceInCrystals = new long[] { 0, 5, 7 };
        // A CrateTime upgrade takes its level from upd1lvl, and that level indexes both tables. A
        // zero coin entry, as at level 1, falls to the crystal price 5, which 4 crystals cannot
        // meet. At level 2, exactly 300 coins is enough. At level 3 the price is 0, yet CanBuy is
        // false.
        Player.Profile.upd1lvl = level;

        Assert.Equal(price, upgrade.GetNextPrice());
        Assert.Equal(inCoins, upgrade.IsNextPriceIsCoins());
        Assert.Equal(canBuy, upgrade.CanBuy(coins, crystals));
    }

    [Fact]
    public void AdMultiplierDoublesCatPayTillItsEndTimeAcrossRestarts()
    {
        StartWith(3, 2);
        Player.Do("wait 1");
        var before = Player.Profile.coins;
        Player.Tap(Player.Cats(2)[0]);
        // A level-2 cat pays 4 coins a tap without the multiplier.
        Assert.Equal(4, Player.Profile.coins - before);

        // Watching the ad closes the upgrade shop, shows the icon and doubles the pay to 8.
        Player.Do("click UpgradeShopButton", "click MultiplierAd", "wait 1");
        Assert.True(Shown("MultiplierIcon"));
        Assert.False(Shown("UpgradeShopPopup"));
        before = Player.Profile.coins;
        Player.Tap(Player.Cats(2)[0]);
        Assert.Equal(8, Player.Profile.coins - before);
        // The timer starts at 30:00, and the one-second wait may already show 29:5x.
        Assert.Matches("popup MultiCoinsPopup: x2 coins, time left: (30:00|29:5\\d)", Player.Do("click MultiplierIcon", "show"));

        // The multiplier outlives a restart while its end time is ahead.
        Player.Restart();
        Assert.True(Player.Game.isMultiplierScore);
        Assert.True(Shown("MultiplierIcon"));

        // Moving the static end time into the past switches the multiplier off within the next
        // update.
        MultiplierTimer.EndTime = GameController.GetCurrentTime() - 1;
        Player.Do("wait 0.1");
        Assert.False(Player.Game.isMultiplierScore);
        Assert.False(Shown("MultiplierIcon"));
    }

    [Fact]
    public void CrystalShopAdGivesOneCrystal()
    {
        Player.StartPlaying();
        Player.Do("click CrystalShopButton");
        Assert.True(Shown("CrystalShopPopup"));

        Player.Do("click CrystalAd");

        Assert.Equal(1, Player.Profile.crystalls);
        Assert.False(Shown("CrystalShopPopup"));
    }

    /// <summary>
    /// The start's move to world 0 is the first counted action.
    /// </summary>
    [Fact]
    public void InterstitialShowsOnceWithinTenCountedActionsButNotInTheFirstFour()
    {
        Player.StartPlaying();
        // The plugin's counter is compared to this baseline, not to zero.
        var shown = DordevelLocator.getPlugin().InterstitialsShown;
        // Three open-and-close rounds bring no interstitial.
        for (var i = 0; i < 3; i++) Player.Do("click CatShopButton", "click CatShopClose");
        Assert.Equal(shown, DordevelLocator.getPlugin().InterstitialsShown);

        // Six more rounds must bring exactly one.
        for (var i = 0; i < 6; i++) Player.Do("click CatShopButton", "click CatShopClose");

        Assert.Equal(shown + 1, DordevelLocator.getPlugin().InterstitialsShown);
    }

    [Fact]
    public void MagnetMergesPairsOfFirstWorldCatsBelowItsLevel()
    {
        // Five level-0 cats, the start's plus four, and two level-1 cats.
        StartWith(3, 0, 0, 0, 0, 1, 1);
        Player.Profile.coins = 1000;
        Player.Do("click UpgradeShopButton", "click UpgradeBuy4", "click UpgradeClose");

        Player.Do("click MagnetoButton", "wait 2");

        Assert.Single(Player.Cats(0));
        // Two level-0 pairs merge and one cat is left. The level-1 cats become 2 + 2 = 4 and are
        // not merged.
        Assert.Equal(4, Player.Cats(1).Length);
    }

    [Fact]
    public void MagnetPairCannotBeTakenIntoAnotherMergeWhileItGlides()
    {
        StartWith(3, 0, 0);
        Player.Profile.coins = 1000;
        Player.Do("click UpgradeShopButton", "click UpgradeBuy4", "click UpgradeClose");
        var cats = Player.Cats(0);
        // The spots are far apart, so no drag lands one cat on another.
        var spots = new[] { "150 1550", "930 1550", "540 650" };
        for (var i = 0; i < 3; i++)
        {
            var p = MainScene.TapPoint(cats[i].gameObject);
            Player.Do(string.Format("drag {0} {1} {2}", p.x, p.y, spots[i]));
        }

        // The first two cats glide together; meanwhile the second is dragged onto the third, and
        // the third onto the first.
        Player.Do("click MagnetoButton");
        Player.Drag(cats[1], cats[2]);
        Player.Drag(cats[2], cats[0]);
        Player.Do("wait 2");

        // Only the gliding pair merges, giving one level-1 cat, and the third cat stays at level
        // 0.
        Assert.Single(Player.Cats(0));
        Assert.Single(Player.Cats(1));
    }

    [Fact]
    public void CrystalShopIsRefusedOnARootedDeviceOrWithTheStoreDownAndOpensOtherwise()
    {
        // Both statics are saved here and restored in finally, so later tests see them unchanged
        // even after a failed assertion.
        var root = RootChecker.DeviceRoot;
        var available = Purchaser.IsShopAvailable;
        try
        {
            Player.StartPlaying();
            // A temp folder acts as the device root, and an su file under system/xbin makes the
            // root check fire.
            var device = Directory.CreateTempSubdirectory("device").FullName;
            Directory.CreateDirectory(Path.Combine(device, "system", "xbin"));
            File.WriteAllText(Path.Combine(device, "system", "xbin", "su"), "");
            RootChecker.DeviceRoot = device;
            Player.Do("click CrystalShopButton");
            Assert.Equal("The shop is not available on a rooted device", PopupText());
            Assert.False(Shown("CrystalShopPopup"));

            // With su gone the device check passes, so the store being down is the next refusal.
            File.Delete(Path.Combine(device, "system", "xbin", "su"));
            Purchaser.IsShopAvailable = false;
            Player.Do("click PopupOk", "click CrystalShopButton");
            Assert.Equal("The shop is not available now, try again later", PopupText());
            Assert.False(Shown("CrystalShopPopup"));

            Purchaser.IsShopAvailable = true;
            Player.Do("click PopupOk", "click CrystalShopButton");
            Assert.True(Shown("CrystalShopPopup"));
        }
        finally
        {
            RootChecker.DeviceRoot = root;
            Purchaser.IsShopAvailable = available;
        }
    }

    [Theory]
    [InlineData(false, 0, 1)]
    [InlineData(true, 1, 0)]
    public void SpecialOfferIsGrantedOnlyWhenPaid(bool pays, int offerBuy, int offerActive)
    {
        var paysBefore = StandardPurchasingModule.PaysForTests;
        try
        {
            Player.StartPlaying();
            Player.Profile.maxLevelCat = 500;
            Player.Profile.OfferActive = 1;
            Player.Profile.offerLevelCat = 2;
            Player.Restart();
            // Set after Restart, so only the purchase started by OfferBuy sees whether the store
            // pays.
            StandardPurchasingModule.PaysForTests = pays;

            Player.Do("click SaleButton", "click OfferBuy");

            // When paid, OfferBuy becomes 1, OfferActive 0 and the popup closes. When unpaid, both
            // flags stay as set and the popup stays open.
            Assert.Equal(offerBuy, Player.Profile.OfferBuy);
            Assert.Equal(offerActive, Player.Profile.OfferActive);
            Assert.Equal(!pays, Shown("OfferPopup"));
        }
        finally
        {
            StandardPurchasingModule.PaysForTests = paysBefore;
        }
    }
}
