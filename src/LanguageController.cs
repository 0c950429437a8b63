/*
 * Looks up user-facing strings by key in a fixed table of Russian and English pairs. It picks
 * Russian only when the system language is Russian and English otherwise, and returns unknown keys
 * unchanged.
 */
using UnityEngine;

public class LanguageController
{
    public class Trans
    {
        public string code;
        public string[] val;
        public Trans(string code, string[] val) { this.code = code; this.val = val; }
    }

    /// <summary>
    /// Each entry keeps Russian text at index 0 and English at index 1, and GetString depends on
    /// that order.
    /// </summary>
    public static Trans[] translations = new Trans[]
    {
        new Trans("ios_alert_title", new string[]{ "Ошибка", "Error" }),
        new Trans("unity_failed", new string[]{ "Не удалось загрузить видео. Проверьте соединение с интернетом", "Failed to load the video. Check internet connection" }),
        new Trans("record_failed", new string[]{ "Не удалось определить голос", "Unable to determine the voice" }),
        new Trans("video", new string[]{ "Открыть новый элемент за просмотр рекламы?", "Open new element for viewing ads?" }),
        new Trans("yes", new string[]{ "Да", "Yes" }),
        new Trans("play_now", new string[]{"ИГРАТЬ", "PLAY NOW"}),
        new Trans("more_games", new string[]{"ДРУГИЕ ИГРЫ", "MORE GAMES"}),
        new Trans("share", new string[]{"Играть мелодии на гитаре в приложении Учиться Играть на Гитаре Симулятор", "Play the guitar in the app Learn Play Guitar Simulator"}),
        new Trans("conversion_error", new string[]{"Некоторые проблемы. Не удалось сохранить запись.", "Some problems. Failed to save the record."})
    };

    const string share = "share";
    public const string conversion_error = "conversion_error";
    public static string shareString { get { return GetString(share);  } }

    /// <summary>
    /// Scans the table in order and returns the first match, so a duplicated code would hide later
    /// entries. For example, GetString("yes") gives "Yes" on an English device, and
    /// GetString("missing") returns "missing".
    /// </summary>
    public static string GetString(string s)
    {
        for (int i = 0; i < translations.Length; i++)
            if (translations[i].code == s)
                return Application.systemLanguage == SystemLanguage.Russian ? translations[i].val[0] : translations[i].val[1];

        return s;
    }
}
