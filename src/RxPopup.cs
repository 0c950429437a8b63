/*
 * Asks whether to watch a rewarded video: Yes shows one and pushes its outcome into the shared
 * result stream, and a failed outcome puts up a toast.
 */
using Standard_Assets.Scripts.UI.Toast;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

// Offers a rewarded video for a locked item. "Yes" shows the video; result gives the outcome of each one.
public class RxPopup : MonoBehaviour
{
    /// <summary>
    /// Static, so every popup and every listener such as LockedItem sees the same stream of
    /// outcomes.
    /// </summary>
    public static readonly Subject<Ads.ShowResult> result = new Subject<Ads.ShowResult>();
    public Text question;
    public Button yesButton;

    void Awake()
    {
        question.text = LanguageController.GetString("video");
        yesButton.GetComponentInChildren<Text>().text = LanguageController.GetString("yes");
        yesButton.OnClickAsObservable()
            .Subscribe(_ => Advertisement.Show("rewardedVideo", new ShowOptions { resultCallback = r => result.OnNext((Ads.ShowResult)r) }))
            .AddTo(this);
        result.Where(r => r == Ads.ShowResult.Failed)
            .Subscribe(_ => Toast.Show(LanguageController.GetString("unity_failed")))
            .AddTo(this);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
