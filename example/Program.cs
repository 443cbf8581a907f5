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
            case "look":
                Look(string.Join(" ", words.Skip(1)), output);
                break;
            case "slide":
                Slide(words[1], numbers[1], output);
                break;
            case "share":
                Share(words[1], string.Join(" ", words.Skip(2)));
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
        var button = Active<Button>(name);
        if (button == null || !button.interactable)
        {
            output.WriteLine("no button " + name);
            return;
        }
        button.onClick.Invoke();
        Engine.Step();
    }

    /// <summary>
    /// Moves the slider of the active object name to value, as a drag on it would.
    /// </summary>
    private static void Slide(string name, float value, TextWriter output)
    {
        var slider = Active<Slider>(name);
        if (slider == null)
        {
            output.WriteLine("no slider " + name);
            return;
        }
        slider.value = value;
        Engine.Step();
    }

    /// <summary>
    /// The active and enabled T of the active object name, or null.
    /// </summary>
    private static T Active<T>(string name) where T : Behaviour
    {
        var target = GameObject.Find(name);
        var component = target != null ? target.GetComponent<T>() : null;
        return component != null && component.isActiveAndEnabled ? component : null;
    }

    /// <summary>
    /// Shares the game's text with the file at path ("share file PATH") or with a blank picture
    /// ("share picture").
    /// </summary>
    private static void Share(string what, string path)
    {
        var share = UnityEngine.Object.FindObjectOfType<ShareController>();
        if (what == "file") share.ShareWithPath(MainScene.ShareText, path);
        else share.ShareWithTexture(MainScene.ShareText, new Texture2D(256, 256));
        Engine.Step();
    }

    /// <summary>
    /// One line for every object called name in the scene, active or hidden: its screen point and
    /// what a player sees of it.
    /// </summary>
    private static void Look(string name, TextWriter output)
    {
        foreach (var transform in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.name == name && !IsPrefab(t)))
        {
            var go = transform.gameObject;
            var point = go.GetComponent<RectTransform>() != null ? (Vector2)transform.position : MainScene.TapPoint(go);
            var line = string.Format("{0}: {1} at {2}", name, go.activeInHierarchy ? "active" : "hidden", point);
            var text = go.GetComponent<Text>();
            if (text != null) line += " text \"" + text.text + "\"";
            var image = go.GetComponent<Image>();
            var sprite = go.GetComponent<SpriteRenderer>();
            if (image != null) line += string.Format(" sprite {0} fill {1} alpha {2}", Name(image.sprite), image.fillAmount, image.color.a);
            if (sprite != null) line += string.Format(" sprite {0} alpha {1}", Name(sprite.sprite), sprite.color.a);
            var audio = go.GetComponent<AudioSource>();
            if (audio != null) line += " mute " + audio.mute;
            output.WriteLine(line);
        }
    }

    private static bool IsPrefab(Transform transform)
    {
        for (; transform != null; transform = transform.parent)
        {
            if (transform == MainScene.Prefabs) return true;
        }
        return false;
    }

    private static string Name(Sprite sprite) => sprite != null ? sprite.name : "none";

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
