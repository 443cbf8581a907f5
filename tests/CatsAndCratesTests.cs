/*
 * Plays the cat-merging game end to end through Player, which drives the scene with text commands
 * such as wait, tap, drag, focus, pause and quit on a save folder made for the test. Most tests
 * build a save with StartWith or StartPlaying, change fields on Player.Profile, then call
 * Player.Restart so the next start reads those fields back. They then advance game time with wait
 * commands and assert on the cats and crates found by tag, and on coins, crystals and shown text.
 * Profile and scene are static and shared, so the tests rely on running one at a time.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CatsAndCratesTests
{
    /// <summary>
    /// Read again on every use, so two reads in one test can be a second apart; the range asserts
    /// below allow for that drift.
    /// </summary>
    private static long Now => GameController.GetCurrentTime();

    private static int Objects() => Player.Cats().Length + Player.Crates().Length;

    /// <summary>
    /// A save past the tutorial with a cat of each given level and the given level 0 crates,
    /// started again.
    /// </summary>
    private static void StartWith(int[] catLevels, int crates = 0)
    {
        Player.StartPlaying();
        // Empties slot 1, dropping the single level 0 cat that StartPlaying leaves, so only the
        // listed cats remain.
        Player.Profile.SetCatAtGame(1, 0);
        foreach (var level in catLevels)
        {
            // Slot level + 1 holds the count of cats of that level, so slot 1 is level 0; repeated
            // levels add one cat each.
            Player.Profile.SetCatAtGame(level + 1, Player.Profile.GetCatAtGame(level + 1) + 1);
        }
        Player.Profile.SetCrateAtGame(1, crates);
        // Restarting saves the edited profile and starts again from it, so the cats and crates are
        // placed from the counts just set.
        Player.Restart();
    }

    [Fact]
    public void RestartRestoresCatsAndCratesAndCreditsTheTimeAway()
    {
        StartWith(new[] { 0, 2 }, 2);
        Player.Profile.coins = 0;
        Player.Profile.cps = 4;
        Player.Profile.lastTimestamp = Now - 600;
        Player.Profile.lastCrateGeneratedTimestamp = Now - 35;
        Player.Restart();

        Assert.Single(Player.Cats(0));
        Assert.Single(Player.Cats(2));
        // The two saved crates come back, and 35 seconds since the last crate adds three more.
        Assert.Equal(2 + 3, Player.Crates().Length);
        // 600 seconds away at 4 coins per second credits 2400, or up to 2404 if the clock ticks
        // over between reads.
        Assert.InRange(Player.Profile.coins, 600 * 4, 601 * 4);

        Player.Do("wait 1");
        Player.Tap(Player.Crates()[4]);
        Player.Restart();
        // Tapping a crate opens it, so only four crates are brought back by the next start.
        Assert.Equal(4, Player.Crates().Length);
    }

    [Theory]
    [InlineData(0, 120 * 60)]
    [InlineData(2, 180 * 60)]
    public void OfflineCoinsAreCappedByTheMoneyBox(int moneyBox, long cappedSeconds)
    {
        Player.StartPlaying();
        Player.Profile.coins = 0;
        Player.Profile.cps = 5;
        Player.Profile.upd3lvl = moneyBox;
        Player.Profile.lastTimestamp = Now - 100000;
        Player.Restart();

        // 100000 seconds away is past both caps: money box level 0 limits the credit to 7200
        // seconds, 36000 coins at 5 per second, and level 2 to 10800 seconds, 54000 coins.
        Assert.Equal(cappedSeconds * 5, Player.Profile.coins);
    }

    [Fact]
    public void CratesForTheTimeAwayStopAtTheWorldsCap()
    {
        StartWith(new[] { 0 }, 10);
        Player.Profile.lastCrateGeneratedTimestamp = Now - 1000;
        Player.Restart();

        // One cat, ten saved crates and 1000 seconds since the last crate: crates are added only
        // until cats and crates together reach maxObjNum.
        Assert.Equal(GameController.maxObjNum, Objects());
    }

    [Fact]
    public void CratesFallOnTheCrateTimerAndOpenIntoCatsOfTheCatInCrateLevel()
    {
        Player.StartPlaying();
        Player.Profile.upd1lvl = 3;
        Player.Profile.upd4lvl = 2;
        Player.Restart();

        // With these upgrade levels the first crate falls between 6.5 and 8 seconds and the second
        // between 13.5 and 14.5 seconds, both level 2.
        Player.Do("wait 6.5");
        Assert.Empty(Player.Crates());
        Assert.False(Player.Game.full.activeSelf);
        Player.Do("wait 1.5");
        Assert.Single(Player.Crates());
        Player.Do("wait 5.5");
        Assert.Single(Player.Crates());
        Player.Do("wait 1");
        Assert.Equal(2, Player.Crates().Count(c => c.Level == 2));
        Player.Tap(Player.Crates()[0]);

        Assert.Single(Player.Cats(2));
        Assert.Single(Player.Crates());
    }

    [Theory]
    [InlineData(0, 14)]
    [InlineData(6, 15)]
    public void AWorldHoldsSixteenCatsAndCratesTogether(int secondCatLevel, int crates)
    {
        // Two cats and 14 crates make 16. With a second level 0 cat, world 0 is already full and
        // no crate falls in 21 seconds; a level 6 cat lives in world 1, so world 0 holds 15 and
        // one more crate fills it.
        StartWith(new[] { 0, secondCatLevel }, 14);
        Player.Do("wait 21");

        Assert.Equal(crates, Player.Crates().Length);
        Assert.False(Player.Game.CanCreateCatForLayer(0));
        Assert.True(Player.Game.full.activeSelf);
    }

    [Fact]
    public void CatsPayEveryTwoSecondsAndATapPaysHalf()
    {
        StartWith(new[] { 3 });
        var start = Player.Profile.coins;
        while (Player.Profile.coins == start) Player.Do("wait 0.034");
        var paid = Player.Profile.coins;
        Assert.Equal(start + 19, paid);
        Assert.Contains(CoinPopups(), t => t == "+19");
        // A level 3 cat pays 19 every two seconds, and the rate is shown as 9 C/S.
        Assert.Equal("9 C/S", Player.Game.cps.text);

        Player.Do("wait 1.9");
        Assert.Equal(paid, Player.Profile.coins);
        Player.Do("wait 0.2");
        Assert.Equal(paid + 19, Player.Profile.coins);

        Player.Tap(Player.Cats(3)[0]);
        // Tapping the cat pays 10 at once, on top of the two timed payments.
        Assert.Equal(paid + 19 + 10, Player.Profile.coins);
        Assert.Contains(CoinPopups(), t => t == "+10");
    }

    private static string[] CoinPopups()
    {
        // The texts of every Text under CoinsHolder, which is where the "+N" coin popups are
        // looked for.
        return GameObject.Find("CoinsHolder").GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    }

    [Fact]
    public void MergingTwoCatsOfALevelMakesTheNextLevelAndShowsItsPopup()
    {
        StartWith(new[] { 0, 0 });
        var crystals = Player.Profile.crystalls;
        var cats = Player.Cats(0);
        // Dragging the second cat onto the first merges them; the wait lets the merge and its
        // popup finish.
        Player.Drag(cats[1], cats[0]);
        Player.Do("wait 1");

        Assert.Single(Player.Cats(1));
        Assert.Empty(Player.Cats(0));
        // The show command's output lists the open popup with its title and the new cat's art.
        Assert.Contains("popup NewCatPopup: New cat! | cat2", Player.Do("show"));
        // A merge gives either no crystal or exactly one.
        Assert.InRange(Player.Profile.crystalls - crystals, 0, 1);
    }

    [Fact]
    public void MergesGiveACrystalAboutOnceInTen()
    {
        // 80 level 0 cats give 40 merges; at about one crystal in ten, 4 are expected, and the
        // range 1 to 12 allows for chance.
        StartWith(Enumerable.Repeat(0, 80).ToArray());
        var crystals = Player.Profile.crystalls;
        for (var i = 0; i < 40; i++)
        {
            var cats = Player.Cats(0);
            var before = Player.Profile.crystalls;
            Player.Drag(cats[1], cats[0]);
            Player.Do("wait 0.6");
            Assert.InRange(Player.Profile.crystalls - before, 0, 1);
        }

        Assert.Equal(40, Player.Cats(1).Length);
        Assert.InRange(Player.Profile.crystalls - crystals, 1, 12);
    }

    /// <summary>
    /// The second cat is let go above the area, right over the first: the drag keeps it at the
    /// area's edge, within a merge's reach, yet it must not merge.
    /// </summary>
    [Fact]
    public void ACatDroppedOutsideTheGameAreaGoesBackInsideWithoutMerging()
    {
        StartWith(new[] { 0, 0 });
        var cats = Player.Cats(0);
        var area = GameController.GameArea;
        var a = MainScene.TapPoint(cats[0].gameObject);
        // The first cat is moved to one unit below the top edge of the area.
        var inside = Camera.main.WorldToScreenPoint(new Vector3(0, area.yMax - 1));
        Player.Do(string.Format("drag {0} {1} {2} {3}", a.x, a.y, inside.x, inside.y));
        var b = MainScene.TapPoint(cats[1].gameObject);
        // The second is dropped two units above that edge, over the first cat.
        var above = Camera.main.WorldToScreenPoint(new Vector3(0, area.yMax + 2));
        Player.Do(string.Format("drag {0} {1} {2} {3}", b.x, b.y, above.x, above.y));
        // The drag has already pulled it back to within one unit of the first cat, which is close
        // enough to merge.
        Assert.True((cats[0].transform.position - cats[1].transform.position).sqrMagnitude < 1);
        Player.Do("wait 1");

        Assert.Equal(2, Player.Cats(0).Length);
        var p = cats[1].transform.position;
        Assert.True(p.x >= area.xMin && p.x <= area.xMax && p.y >= area.yMin && p.y <= area.yMax);
    }

    [Fact]
    public void CatsOfDifferentLevelsDoNotMerge()
    {
        StartWith(new[] { 0, 1 });
        Player.Drag(Player.Cats(0)[0], Player.Cats(1)[0]);
        Player.Do("wait 1");

        Assert.Single(Player.Cats(0));
        Assert.Single(Player.Cats(1));
    }

    [Fact]
    public void ALevelSixCatLivesInWorldOneHiddenWhileWorldZeroShows()
    {
        StartWith(new[] { 5, 6 });
        Player.Do("wait 0.5");
        var five = Assert.Single(Player.Cats(5));
        var six = Assert.Single(Player.Cats(6));

        // World 0 is shown: the level 5 cat is live in it, while the level 6 cat sits in world 1
        // with its collider and renderer off.
        Assert.Equal(0, Player.Game.CurrLayer);
        Assert.Equal(0, five.Layer);
        Assert.True(five.GetCollider().enabled);
        Assert.True(five.GetRenderer().enabled);
        Assert.Equal(1, six.Layer);
        Assert.True(six.IsHided);
        Assert.False(six.GetCollider().enabled);
        Assert.False(six.GetRenderer().enabled);
    }

    [Theory]
    [InlineData("focus false", "focus true")]
    [InlineData("pause true", "pause false")]
    public void LeavingSavesTheTimeAndComingBackCreditsItUncapped(string leave, string back)
    {
        StartWith(new[] { 3 });
        Player.Profile.lastTimestamp = 0;
        Player.Do(leave);
        // Leaving stores the current time at once and writes it to PlayerPrefs.json on disk, where
        // it is kept as a JSON string.
        Assert.InRange(Player.Profile.lastTimestamp, Now - 1, Now);
        Assert.Contains("\"lastTimestamp\":\"" + Player.Profile.lastTimestamp + "\"", File.ReadAllText(Path.Combine(Player.Folder, "PlayerPrefs.json")));

        var coins = Player.Profile.coins;
        Player.Profile.lastTimestamp = Now - 10000;
        Player.Do(back);

        // 10000 seconds at 9 coins per second credits 90000 coins, more than the 7200-second cap
        // used on restart would allow. The upper bound leaves room for one extra second and for
        // one 19-coin payment.
        Assert.InRange(Player.Profile.coins - coins, 10000 * 9, 10001 * 9 + 19);
        Assert.InRange(Player.Profile.lastTimestamp, Now - 1, Now);
    }

    [Theory]
    [InlineData(999, "999")]
    [InlineData(1000, "1.00K")]
    [InlineData(1234567, "1.23M")]
    [InlineData(2500000000, "2.50B")]
    [InlineData(3000000000000, "3.00T")]
    public void FormatPriceNamesEachRange(long value, string expected)
    {
        // The long and float overloads must give the same text: values under 1000 stay whole, and
        // larger ones take two decimals and the suffix of their range.
        Assert.Equal(expected, GameController.FormatPrice(value));
        Assert.Equal(expected, GameController.FormatPrice((float)value));
    }
}
