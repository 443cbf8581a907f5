// The host: does Unity's part for the game. It builds the main scene, then reads one command a
// line from standard input (see README.md) and runs the frame loop between them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Dordevel;

public static class Program
{
    public static void Main(string[] args)
    {
        MainScene.Start(args.Length > 0 ? args[0] : "save");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Execute(line, Console.Out)) return;
        }
        Engine.Quit();
    }

    /// <summary>
    /// Runs one command; false after quit.
    /// </summary>
    public static bool Execute(string line, TextWriter output)
    {
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0).ToArray();
        switch (words[0])
        {
            case "tap":
                Engine.MouseDown(new Vector2(numbers[0], numbers[1]));
                Engine.Step();
                Engine.MouseUp(new Vector2(numbers[0], numbers[1]));
                Engine.Step();
                break;
            case "drag":
                Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]));
                break;
            case "click":
                Click(words.Length > 1 ? string.Join(" ", words.Skip(1)) : string.Empty, output);
                break;
            case "debug":
                if (!DordevelTestSuite.Instance.Press(string.Join(" ", words.Skip(1)))) output.WriteLine("no debug button " + string.Join(" ", words.Skip(1)));
                Engine.Step();
                break;
            case "wait":
                Engine.Run(numbers[0]);
                break;
            case "focus":
                Engine.SendMessageToAll("OnApplicationFocus", words[1] == "true");
                Engine.Step();
                break;
            case "pause":
                Engine.SendMessageToAll("OnApplicationPause", words[1] == "true");
                Engine.Step();
                break;
            case "show":
                Show(output);
                break;
            case "quit":
                Engine.Quit();
                return false;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    /// <summary>
    /// Presses at from, moves there in ten frames and releases at to.
    /// </summary>
    private static void Drag(Vector2 from, Vector2 to)
    {
        Engine.MouseDown(from);
        Engine.Step();
        for (var i = 1; i <= 10; i++)
        {
            Engine.MouseMove(Vector2.LerpUnclamped(from, to, i / 10f));
            Engine.Step();
        }
        Engine.MouseUp(to);
        Engine.Step();
    }

    /// <summary>
    /// Clicks the UI button of the active object name, as a tap on it would: only an active,
    /// enabled and interactable button answers.
    /// </summary>
    private static void Click(string name, TextWriter output)
    {
        var target = GameObject.Find(name);
        var button = target != null ? target.GetComponent<Button>() : null;
        if (button == null || !button.isActiveAndEnabled || !button.interactable)
        {
            output.WriteLine("no button " + name);
            return;
        }
        button.onClick.Invoke();
        Engine.Step();
    }

    private static void Show(TextWriter output)
    {
        var game = MainScene.Game;
        output.WriteLine("coins: " + BaseProfile.instance.coins);
        output.WriteLine("crystals: " + BaseProfile.instance.crystalls);
        output.WriteLine("coins/s: " + game.cps.text);
        output.WriteLine("world: " + game.CurrLayer);
        foreach (var cat in GameObject.FindGameObjectsWithTag("cat").Select(go => go.GetComponent<Cat>()))
        {
            output.WriteLine(string.Format("cat level {0} world {1} at {2}", cat.CatLevel, cat.Layer, MainScene.TapPoint(cat.gameObject)));
        }
        foreach (var crate in GameObject.FindGameObjectsWithTag("crate").Select(go => go.GetComponent<Crate>()))
        {
            output.WriteLine(string.Format("crate level {0} world {1} at {2}", crate.Level, crate.Layer, MainScene.TapPoint(crate.gameObject)));
        }
        foreach (var popup in MainScene.Popups.Where(p => p.activeInHierarchy))
        {
            var texts = popup.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t.Length > 0);
            output.WriteLine("popup " + popup.name + ": " + string.Join(" | ", texts));
        }
        if (SceneManager.LoadedScene != null) output.WriteLine("scene: " + SceneManager.LoadedScene);
        foreach (var intent in AndroidJavaObject.StartedActivities)
        {
            output.WriteLine("share: " + intent.Describe());
        }
    }
}
