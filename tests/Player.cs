using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as a user does: through the example's scene and its commands, on a save folder
/// of the test's own.
/// </summary>
public static class Player
{
    public static string Folder;

    public static GameController Game => MainScene.Game;
    public static BaseProfile Profile => BaseProfile.instance;

    /// <summary>
    /// A new save folder and a first start: the tutorial begins.
    /// </summary>
    public static void StartNew()
    {
        Folder = Directory.CreateTempSubdirectory("cats").FullName;
        MainScene.Start(Folder);
    }

    /// <summary>
    /// Quits, which saves, and starts again on the same folder.
    /// </summary>
    public static void Restart()
    {
        Do("quit");
        MainScene.Start(Folder);
    }

    /// <summary>
    /// A save past the tutorial, with its one level 0 cat, started again.
    /// </summary>
    public static void StartPlaying()
    {
        StartNew();
        Restart();
    }

    public static string Do(params string[] commands)
    {
        var output = new StringWriter();
        foreach (var command in commands) Program.Execute(command, output);
        return output.ToString();
    }

    public static Cat[] Cats(int level) => Cats().Where(c => c.CatLevel == level).ToArray();

    public static Cat[] Cats() => GameObject.FindGameObjectsWithTag("cat").Select(go => go.GetComponent<Cat>()).ToArray();

    public static Crate[] Crates() => GameObject.FindGameObjectsWithTag("crate").Select(go => go.GetComponent<Crate>()).ToArray();

    public static string Tap(Component target)
    {
        var p = MainScene.TapPoint(target.gameObject);
        return Do(string.Format("tap {0} {1}", p.x, p.y));
    }

    public static string Drag(Component from, Component to)
    {
        var a = MainScene.TapPoint(from.gameObject);
        var b = MainScene.TapPoint(to.gameObject);
        return Do(string.Format("drag {0} {1} {2} {3}", a.x, a.y, b.x, b.y));
    }
}
