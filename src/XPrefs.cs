using UnityEngine;

// The player's opened items, kept in PlayerPrefs.
public static class XPrefs
{
    public static void OpenTrack(string key)
    {
        PlayerPrefs.SetInt(key, 1);
    }

    public static bool IsOpened(string key)
    {
        return PlayerPrefs.GetInt(key) == 1;
    }
}
