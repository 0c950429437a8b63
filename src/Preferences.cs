/*
 * Holds sound and vibration toggles as reactive properties that are saved to PlayerPrefs as 1 or 0
 * and default to enabled.
 */
using UniRx;
using UnityEngine;

public class Preferences
{
    public static BoolReactiveProperty soundEnabled = new BoolReactiveProperty(true);
    public static BoolReactiveProperty vibrationEnabled = new BoolReactiveProperty(true);

    public Preferences(){
    }

    static Preferences(){
        // Loads the stored flag, defaulting to 1, when the chain subscribes. Skip(1) drops the
        // first value the property emits, and each later change is saved.
        soundEnabled.Skip(1).DoOnSubscribe(() => soundEnabled.Value = PlayerPrefs.GetInt("SoundEnabled", 1) > 0)
            .Select(b => b ? 1 : 0).Subscribe(i => PlayerPrefs.SetInt("SoundEnabled", i));
        vibrationEnabled.Skip(1).DoOnSubscribe(() => vibrationEnabled.Value = PlayerPrefs.GetInt("VibrationEnabled", 1) > 0)
            .Select(b => b ? 1 : 0).Subscribe(i => PlayerPrefs.SetInt("VibrationEnabled", i));
    }
}
