/*
 * Checks the first-run tutorial that Player.StartNew begins: one level-0 cat, a crate dropped to
 * its DropPoint, a blinking hand and hidden buttons. It then checks that tapping the crate and
 * merging the two cats ends the tutorial.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void FirstStartShowsTheTutorialCatFallingCrateAndHand()
    {
        Player.StartNew();
        Player.Do("wait 2");

        Assert.True(Player.Game.isTutor);
        Assert.Single(Player.Cats(0));
        var crate = Assert.Single(Player.Crates());
        Assert.Equal(crate.DropPoint, crate.transform.position.y, 3);
        Assert.True(Player.Game.Tutorial.gameObject.activeSelf);
        var blink = Player.Game.Tutorial.BlinkImage;
        var alphas = Enumerable.Range(0, 20).Select(i =>
        {
            // Twenty single frames sample the blink's alpha, and only the peak over them is
            // checked.
            Engine.Step();
            return blink.color.a;
        }).ToArray();
        Assert.True(alphas.Max() > 0.8f);
        Assert.Null(GameObject.Find("CatShopButton"));
        Assert.Equal(0, Player.Profile.firstLaunch);
    }

    [Fact]
    public void TappingTheCrateAndMergingEndsTheTutorialAndBringsTheButtonsBack()
    {
        Player.StartNew();
        Player.Do("wait 2");
        Player.Tap(Player.Crates()[0]);
        var cats = Player.Cats(0);
        Assert.Equal(2, cats.Length);

        // Dragging the crate's cat onto the first merges them into one level-1 cat.
        Player.Drag(cats[1], cats[0]);
        Player.Do("wait 1");

        Assert.Single(Player.Cats(1));
        Assert.Empty(Player.Cats(0));
        Assert.False(Player.Game.isTutor);
        Assert.Equal(1, Player.Profile.catsOpened);
        foreach (var button in new[] { "CatShopButton", "CrystalShopButton", "WikiButton", "SettingsButton", "ProgressButton" })
        {
            Assert.NotNull(GameObject.Find(button));
        }
        Assert.Contains("popup NewCatPopup", Player.Do("show"));
    }
}
