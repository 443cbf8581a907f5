// Stand-in for the Dordevel ads SDK: one ads plugin whose rewarded video is always loaded and
// always watched, with interstitials counted, and the debug panel whose buttons the host presses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dordevel
{
    public static class DordevelLocator
    {
        private static readonly DordevelPlugin _plugin = new DordevelPlugin();

        public static DordevelPlugin getPlugin()
        {
            return _plugin;
        }
    }

    public class DordevelPlugin
    {
        public bool IsRewardedVideoLoaded
        {
            get { return true; }
        }

        public int InterstitialsShown { get; private set; }

        /// <summary>
        /// Shows the loaded video; the player always watches it to the end, so onResult gets true
        /// at once.
        /// </summary>
        public void ShowRewardedVideoAd(Action<bool> onResult)
        {
            Debug.Log("Dordevel: rewarded video shown");
            if (onResult != null)
            {
                onResult(true);
            }
        }

        public void ShowInterstitial()
        {
            InterstitialsShown++;
            Debug.Log("Dordevel: interstitial shown (" + InterstitialsShown + ")");
        }
    }

    public class DordevelTestSuite
    {
        private static readonly DordevelTestSuite _instance = new DordevelTestSuite();
        private readonly Dictionary<string, Action> _buttons = new Dictionary<string, Action>();

        public static DordevelTestSuite Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A button added again under the same name replaces the earlier one.
        /// </summary>
        public void AddButton(string name, Action action)
        {
            _buttons[name] = action;
        }

        /// <summary>
        /// Presses the debug button called name; false if there is none.
        /// </summary>
        public bool Press(string name)
        {
            Action action;
            if (name == null || !_buttons.TryGetValue(name, out action))
            {
                return false;
            }

            if (action != null)
            {
                action();
            }
            return true;
        }
    }
}
