/*
 * Looks up display text by key in one fixed table; callers fill placeholders such as {0}
 * themselves with string.Format.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dordevel
{
    /// <summary>
    /// The game's texts by key. Only English ships, so every language gets it; a key without a
    /// text comes back as it is.
    /// </summary>
    public static class Localizator
    {
        /// <summary>
        /// Keys match case-sensitively with the dictionary's default comparer, which is why
        /// WikiController lowers sprite names before the lookup.
        /// </summary>
        private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>
        {
            { "needcats", "Open {0} more cats to reach this world" },
            { "needcat", "{0} more cats to the next world" },
            { "purchased", "Purchased: {0}" },
            { "produce", "Produces: {0}" },
            { "box_full", "The box is full! Merge some cats first" },
            { "not_enough_coins", "Not enough coins" },
            { "not_enough_crystals_buy", "Not enough crystals. Buy more?" },
            { "lvl", "level" },
            { "universe_level", "Universe {0}" },
            { "multitimer", "x2 coins, time left:" },
            { "rooted_device", "The shop is not available on a rooted device" },
            { "unable_show_shop", "The shop is not available now, try again later" },
            { "respawn_message", "Start a new universe? Cats, crates and coins are lost; you get 30 crystals and cats earn 10% more" },
            { "respawn_message_info", "Make the top cat 4 times to start a new universe" },
            { "c_s", "{0} C/S" }
        };

        /// <summary>
        /// The language parameter defaults to Unknown and is never read, so every call reads the
        /// same table.
        /// </summary>
        public static string s(string key, SystemLanguage language = SystemLanguage.Unknown)
        {
            string text;
            // Example: s("lvl") gives "level", while s("Lvl") finds nothing and returns "Lvl"; a
            // null key makes TryGetValue throw ArgumentNullException.
            return _texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
