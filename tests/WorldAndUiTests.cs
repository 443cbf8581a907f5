/*
 * Drives world switching, universe respawn, progress, popups, settings, wiki, sharing and debug
 * commands through Player and checks both the profile and the scene. Worlds hold six cat levels
 * each: level 6 belongs to World2 (layer 1), level 24 to World5 (layer 4), and a cat outside the
 * current layer is hidden. StartWithWorlds builds a save with chosen open worlds and cats, and
 * StartInLastWorld uses it to enter the last world with the top cat. Waits are timed: a world
 * transition needs about a second, and a popup's cancel is ignored half a second in.
 */
using System;
using System.IO;
using System.Linq;
using Dordevel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldAndUiTests
{
    private static void StartWithWorlds(int catsOpened, int worldsOpen, params int[] catLevels)
    {
        Player.StartPlaying();
        Player.Profile.catsOpened = catsOpened;
        // isTransitionOpen counts the worlds opened past the first, so 4 reaches World5.
        Player.Profile.isTransitionOpen = worldsOpen;
        // Slot 1 is emptied so the start's level-0 cat is gone and only the listed levels remain.
        // Slots are one-based by level.
        Player.Profile.SetCatAtGame(1, 0);
        foreach (var level in catLevels) Player.Profile.SetCatAtGame(level + 1, Player.Profile.GetCatAtGame(level + 1) + 1);
        Player.Restart();
    }

    /// <summary>
    /// A game in the last world with the top cat made upgrades times.
    /// </summary>
    private static void StartInLastWorld(int upgrades)
    {
        StartWithWorlds(24, 4, 24);
        Player.Profile.MaxLevelCatUpgrade = upgrades;
        Player.Profile.coins = 5000;
        // World5 is layer 4, and the 1.5 s wait lets its transition finish. Fewer than 4 upgrades
        // make the respawn only explain.
        Player.Do("click World5", "wait 1.5");
    }

    private static string Show() => Player.Do("show");

    [Fact]
    public void OpenWorldSwitchesWithTheTransitionAndShowsItsCats()
    {
        StartWithWorlds(6, 1, 0, 6);
        var cat0 = Player.Cats(0)[0];
        var cat6 = Player.Cats(6)[0];
        // Level 6 belongs to World2, so it is hidden while World1 shows.
        Assert.True(cat6.IsHided);
        Assert.StartsWith("BackGround: active at (540.00, 960.00) sprite world1 ", Player.Do("look BackGround"));

        Player.Do("click World2");
        Assert.True(cat6.IsHided);
        // Mid-transition the old layer still shows, with the new background layered in.
        Assert.True(Player.Game.BackGroundNew.activeSelf);

        // After 1.1 s the layer has changed, the cats have swapped visibility and the new
        // background has taken over.
        Player.Do("wait 1.1");
        Assert.Equal(1, Player.Game.CurrLayer);
        Assert.False(cat6.IsHided);
        Assert.True(cat0.IsHided);
        Assert.Equal("world2", Player.Game.BackGround.GetComponent<Image>().sprite.name);
        Assert.False(Player.Game.BackGroundNew.activeSelf);
    }

    [Fact]
    public void AnotherWorldSwitchIsIgnoredWhileTheTransitionRuns()
    {
        StartWithWorlds(6, 1, 0, 6);
        // World1 clicked 0.3 s into the transition is dropped, so the game ends in layer 1.
        Player.Do("click World2", "wait 0.3", "click World1", "wait 1.5");

        Assert.Equal(1, Player.Game.CurrLayer);
        Assert.False(Player.Cats(6)[0].IsHided);
        Assert.True(Player.Cats(0)[0].IsHided);
    }

    [Fact]
    public void LockedWorldShowsTheLocationPopupWithTheCatsStillNeeded()
    {
        Player.StartPlaying();
        var output = Player.Do("click World2", "show");

        Assert.Equal(0, Player.Game.CurrLayer);
        Assert.Contains("popup LocationPopup: Open 6 more cats to reach this world", output);
        // World3 has no button while World2 is still locked.
        Assert.Contains("no button World3", Player.Do("click World3"));
        Player.Do("click LocationClose");
        Assert.DoesNotContain("LocationPopup", Show());
    }

    [Fact]
    public void CatMergedIntoTheNextWorldFliesAsABubbleToItsButton()
    {
        StartWithWorlds(5, 0, 5, 5);
        var cats = Player.Cats(5);
        Player.Drag(cats[1], cats[0]);
        Player.Do("wait 0.5");

        var bubble = UnityEngine.Object.FindObjectOfType<BubbleCatController>();
        Assert.NotNull(bubble);
        // Two level-5 cats merge into level 6, whose sprite is named cat7. It belongs to World2,
        // so the new cat stays hidden and a bubble carries it to that button.
        Assert.Equal("cat7", bubble.GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(Player.Cats(6)[0].IsHided);

        Player.Do("wait 1");
        Assert.False(bubble.gameObject.activeSelf);
        var button = GameObject.Find("World2").transform.position;
        // Within the next second the bubble reaches the button and is switched off.
        Assert.True((bubble.transform.position - button).magnitude < 0.01f);
    }

    [Fact]
    public void UniverseRespawnWipesTheGameForCrystalsAndTheNextUniverse()
    {
        StartInLastWorld(4);
        Assert.Equal(4, Player.Game.CurrLayer);
        var crystals = Player.Profile.crystalls;

        Player.Do("click RespawnButton");
        Assert.Contains("popup Popup: Start a new universe?", Show());
        // Confirmed after a one-second wait, then 1.5 s covers the move back to layer 0.
        Player.Do("wait 1", "click PopupOk", "wait 1.5");

        Assert.Empty(Player.Cats());
        Assert.Empty(Player.Crates());
        Assert.Equal(0, Player.Profile.coins);
        // The respawn gives 30 crystals.
        Assert.Equal(crystals + 30, Player.Profile.crystalls);
        Assert.Equal(1, Player.Profile.UniverseLevel);
        Assert.Equal(0, Player.Profile.MaxLevelCatUpgrade);
        Assert.Equal(0, Player.Profile.catsOpened);
        Assert.Equal(0, Player.Game.CurrLayer);
        Assert.Equal("Universe 1", Player.Game.UniverseLevelLabel.text);
        // In layer 0 the respawn button is gone, and clicking it raises no popup.
        Assert.Contains("no button RespawnButton", Player.Do("click RespawnButton"));
        Assert.DoesNotContain("popup Popup", Show());
    }

    [Fact]
    public void WipedUniverseStaysEmptyAfterARestart()
    {
        StartInLastWorld(4);
        // Eleven seconds let a crate drop, so the wipe must clear it and the restart must not
        // bring it back.
        Player.Do("wait 11");
        Assert.Single(Player.Crates());
        Player.Do("click RespawnButton", "wait 1", "click PopupOk", "wait 1.5");
        Player.Restart();

        Assert.Equal(1, Player.Profile.UniverseLevel);
        Assert.Empty(Player.Cats());
        Assert.Empty(Player.Crates());
    }

    [Fact]
    public void UniverseRespawnWithFewerThanFourTopCatsOnlyExplains()
    {
        StartInLastWorld(3);
        var output = Player.Do("click RespawnButton", "show");

        // With three upgrades the popup only explains and offers OK but no cancel, and nothing is
        // wiped.
        Assert.Contains("popup Popup: Make the top cat 4 times to start a new universe", output);
        Assert.Contains("no button PopupCancel", Player.Do("click PopupCancel"));
        Player.Do("click PopupOk");
        Assert.Equal(0, Player.Profile.UniverseLevel);
        Assert.Equal(5000, Player.Profile.coins);
        Assert.Single(Player.Cats(24));
    }

    [Fact]
    public void RespawnButtonIsHiddenBelowTheLastWorld()
    {
        StartWithWorlds(24, 4, 24);
        Player.Profile.MaxLevelCatUpgrade = 4;
        // MaxLevelCatUpgrade is 4, but World4 is layer 3, below the last world, so the button is
        // absent.
        Assert.Contains("no button RespawnButton", Player.Do("click World4", "wait 1.5", "click RespawnButton"));
    }

    [Theory]
    [InlineData(3, new[] { 3, 2 }, "18.5%")]
    [InlineData(24, new[] { 24 }, "100%")]
    public void ProgressBarShowsTheOpenedCatsShare(int catsOpened, int[] levels, string expected)
    {
        // catsOpened / 6 opens the worlds the cats reach: 3 gives 0 and 24 gives 4.
        StartWithWorlds(catsOpened, catsOpened / 6, levels);
        Player.Do("wait 0.1");

        Assert.Equal(expected, Player.Game.ProgressText.text);
        Player.Do("click ProgressButton");
        var fill = GameObject.Find("PlanetBarFill").GetComponent<Image>();
        // The planet bar's fill is the label's percent as a fraction, to three places: 18.5% is
        // 0.185.
        Assert.Equal(float.Parse(expected.TrimEnd('%')) / 100f, fill.fillAmount, 3);
        Player.Do("click PlanetClose");
        Assert.DoesNotContain("PlanetPopup", Show());
    }

    [Fact]
    public void NewCatSparksFlyToTheProgressButtonAndPulseIt()
    {
        Player.StartPlaying();
        Player.Do("wait 12");
        // Twelve seconds let the first crate drop, and tapping it opens the cat that sends three
        // sparks.
        Player.Tap(Player.Crates()[0]);
        var sparks = GameObject.Find("Sparks").GetComponentsInChildren<Spark>();
        Assert.Equal(3, sparks.Length);
        var button = Player.Game.ProgressButton.transform;
        var closest = float.MaxValue;
        var largest = 0f;
        for (var frame = 0; frame < 75; frame++)
        {
            // The closest any live spark comes to the button and the largest button scale are
            // tracked over 75 frames.
            foreach (var spark in sparks.Where(s => s != null)) closest = Math.Min(closest, (spark.transform.position - button.position).magnitude);
            largest = Math.Max(largest, button.localScale.x);
            Engine.Step();
        }

        Assert.True(closest < 1f);
        // This uses Unity's overloaded equality, which treats destroyed objects as null.
        Assert.All(sparks, s => Assert.True(s == null));
        Assert.True(GameObject.Find("Sparks") == null);
        // The button grew past 1.15 while pulsing and is back at scale 1.
        Assert.True(largest > 1.15f);
        Assert.Equal(1, button.localScale.x, 3);
    }

    [Fact]
    public void SoundAndMusicTogglesMuteTheirClipsAndAreSaved()
    {
        Player.StartPlaying();
        var music = GameObject.Find("music").GetComponent<AudioSource>();
        // Sound mutes the click and new-cat clips but not the music source, and the setting is
        // stored in the profile.
        Player.Do("click SettingsButton", "click SoundToggle");

        Assert.False(Player.Profile.soundEnabled);
        Assert.True(Player.Game.buttonClick.mute);
        Assert.True(Player.Game.newCat.mute);
        Assert.False(music.mute);

        Player.Do("click MusicToggle");
        Assert.False(Player.Profile.musicEnabled);
        Assert.True(music.mute);

        // Turning sound back on unmutes the clips, and SettingsClose removes the popup.
        Player.Do("click SoundToggle", "click SettingsClose");
        Assert.True(Player.Profile.soundEnabled);
        Assert.False(Player.Game.buttonClick.mute);
        Assert.DoesNotContain("SettingsPopup", Show());
    }

    [Fact]
    public void MutedMusicStaysMutedAfterARestart()
    {
        Player.StartPlaying();
        Player.Do("click SettingsButton", "click MusicToggle");
        // Restart loads from the profile: music stays muted, while sound, which was left on, is
        // not.
        Player.Restart();

        Assert.True(GameObject.Find("music").GetComponent<AudioSource>().mute);
        Assert.False(Player.Game.buttonClick.mute);
    }

    [Fact]
    public void WikiOpensTheCatsUpToTheLastOpenedAndLocksTheRest()
    {
        StartWithWorlds(5, 0, 0);
        // Five opened cats show cat1 to cat6, followed by two locked entries.
        Assert.Contains("popup Wiki: cat1 | cat2 | cat3 | cat4 | cat5 | cat6 | ??? | ???", Player.Do("click WikiButton", "show"));
        Player.Do("click WikiClose");
        Assert.DoesNotContain("popup Wiki", Show());

        // Spawning a level-6 cat opens cat7 and its new-cat popup, which is closed before the wiki
        // reopens. Two locked entries still follow.
        Player.Do("debug Spawn cat 6", "click NewCatClose", "click WikiButton");
        Assert.Contains("popup Wiki: cat1 | cat2 | cat3 | cat4 | cat5 | cat6 | cat7 | ??? | ???", Show());
    }

    [Fact]
    public void PopupIgnoresAnEarlyTapAndConfirmRunsTheAction()
    {
        StartInLastWorld(4);
        // PopupCancel at 0.5 s is ignored, so the popup stays.
        Player.Do("click RespawnButton", "wait 0.5", "click PopupCancel");
        Assert.Contains("popup Popup", Show());

        Player.Do("click PopupOk");
        Assert.DoesNotContain("popup Popup", Show());
        Assert.Equal(1, Player.Profile.UniverseLevel);
    }

    [Fact]
    public void PopupCancelAfterASecondClosesWithoutTheAction()
    {
        StartInLastWorld(4);
        // After a full second the cancel takes effect: no respawn, and the top cat remains.
        Player.Do("click RespawnButton", "wait 1", "click PopupCancel");

        Assert.DoesNotContain("popup Popup", Show());
        Assert.Equal(0, Player.Profile.UniverseLevel);
        Assert.Single(Player.Cats(24));
    }

    [Fact]
    public void ShareButtonSendsTheText()
    {
        Player.StartPlaying();
        var output = Player.Do("click ShareButton", "show");

        // Without a path, only the text goes into the intent.
        Assert.Contains("share: android.content.Intent: setAction(android.content.Intent.ACTION_SEND); setType(image/*); putExtra(android.content.Intent.EXTRA_TEXT, My cats are evolving!)", output);
        Assert.DoesNotContain("EXTRA_STREAM", output);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ShareWithPathAddsTheFileOnlyWhenItExists(bool exists)
    {
        Player.StartPlaying();
        var path = Path.Combine(Player.Folder, "picture.png");
        // One byte is enough, since only the file's existence matters.
        if (exists) File.WriteAllBytes(path, new byte[] { 1 });
        var output = Player.Do("share file " + path, "show");

        // The activity starts either way, and the stream extra is added only for an existing file.
        Assert.Single(AndroidJavaObject.StartedActivities);
        Assert.Equal(exists, output.Contains("putExtra(android.content.Intent.EXTRA_STREAM, android.net.Uri(java.io.File(" + path + ")))"));
    }

    [Fact]
    public void ShareWithTextureSavesAPngAndSharesIt()
    {
        Player.StartPlaying();
        var output = Player.Do("share picture", "show");

        var file = Assert.Single(Directory.GetFiles(Player.Folder, "s_*.png"));
        // The first four bytes are the PNG signature, so a real PNG was written.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(file).Take(4).ToArray());
        Assert.Single(AndroidJavaObject.StartedActivities);
        Assert.Contains("EXTRA_STREAM, android.net.Uri(java.io.File(" + file + "))", output);
    }

    [Fact]
    public void ComicsButtonLoadsTheComicsScene()
    {
        Player.StartPlaying();
        Player.Do("click ComicsButton");

        Assert.Equal("Comics", SceneManager.LoadedScene);
        // The -1 default tells a missing key from the stored 0.
        Assert.Equal(0, PlayerPrefs.GetInt("isComicsShown", -1));
        Assert.True(Player.Game.Black.activeSelf);
    }

    [Fact]
    public void DebugButtonsAddCoinsCrystalsAndCats()
    {
        Player.StartPlaying();
        var coins = Player.Profile.coins;
        var crystals = Player.Profile.crystalls;
        Player.Do("debug Add 100B Coins", "debug Add 1000 Crystals", "debug Spawn cat 6", "debug Spawn cat 12", "debug Spawn cat 18", "debug Spawn MAX cat");

        // "100B" is read as 100 billion.
        Assert.Equal(coins + 100000000000L, Player.Profile.coins);
        Assert.Equal(crystals + 1000, Player.Profile.crystalls);
        // Each numbered spawn makes a cat of that level, and MAX makes level 24.
        foreach (var level in new[] { 6, 12, 18, 24 }) Assert.Single(Player.Cats(level));
    }

    [Fact]
    public void AnotherTopCatUpgradesTheOneThereInsteadOfSpawning()
    {
        Player.StartPlaying();
        Player.Do("debug Spawn MAX cat", "debug Spawn MAX cat");

        // The second top cat is not placed. It raises MaxLevelCatUpgrade, which the cat's label
        // shows and which survives a restart.
        var cat = Assert.Single(Player.Cats(24));
        Assert.Equal(2, Player.Profile.MaxLevelCatUpgrade);
        Assert.Equal("2", cat.CatLevelLabel.text);
        Player.Restart();
        Assert.Equal(2, Player.Profile.MaxLevelCatUpgrade);
        Assert.Equal("2", Assert.Single(Player.Cats(24)).CatLevelLabel.text);
    }

    [Fact]
    public void SliderLabelShowsThePercent()
    {
        Player.StartPlaying();
        var output = Player.Do("click SettingsButton", "slide Slider 0.456", "look SliderLabel");

        // 0.456 is shown rounded to a whole percent, 46%.
        Assert.Contains("SliderLabel: active at (540.00, 860.00) text \"46%\"", output);
    }
}
