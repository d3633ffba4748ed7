/*
 * Looks up the game's display strings in a fixed table filled when the class is first used;
 * GetString throws KeyNotFoundException for any key not in the table.
 */
using System.Collections.Generic;

/// <summary>
/// The game's strings by key.
/// </summary>
public static class LanguageController {
    static Dictionary<string, string> strings = new Dictionary<string, string> {
        { "app_name", "Juice Glass" },
        { "iplay", "I play" },
        { "inapp", "in" }
    };

    public static string GetString (string key) {
        return strings[key];
    }
}
