using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Counts down to the x2 coin multiplier's end time, saved in PlayerPrefs as "multiplierEndTime"
/// (seconds from GameController.GetCurrentTime(), as a string). Runs while its object is active.
/// </summary>
public class MultiplierTimer : MonoBehaviour
{
    public GameController GameController;
    public UICanvasController CanvasController;

    public static long EndTime
    {
        get { return long.Parse(PlayerPrefs.GetString("multiplierEndTime", "0"), CultureInfo.InvariantCulture); }
        set { PlayerPrefs.SetString("multiplierEndTime", value.ToString(CultureInfo.InvariantCulture)); }
    }

    /// <summary>
    /// Time left as mm:ss, 00:00 once it is over.
    /// </summary>
    public string CurrentTime
    {
        get
        {
            long left = Math.Max(0, EndTime - GameController.GetCurrentTime());
            return string.Format("{0:00}:{1:00}", left / 60, left % 60);
        }
    }

    private void Update()
    {
        if (GameController.isMultiplierScore && EndTime <= GameController.GetCurrentTime())
        {
            GameController.isMultiplierScore = false;
            CanvasController.MultiplierIcon.SetActive(false);
        }
    }
}
