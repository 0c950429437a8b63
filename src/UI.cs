/*
 * Drives the menu, instrument choice and play screens. Buttons set Guitar.Game's choose and mode,
 * changeScreen fades one canvas group in and another out, and applyChoose turns on either the
 * strum view or the track player. Awake publishes the singleton and Start wires popup sounds and
 * slider resets. After that, init must be called once Guitar.Game.instance exists, because every
 * button handler reads game.
 */
using Ads;
using Midi;
using Standard_Assets.Scripts;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UI : MonoBehaviour
{
    private Guitar.Game game;

    [Header("Select Backgrounds")]
    [SerializeField] private Image background;

    [SerializeField] private Sprite[] backs;
    [Header("Update")]
    
    public GameObject fxPopup;
    public Button showFXPopup;
    public Sprite active;
    public Sprite idle;
    public GameObject play;
    [SerializeField] private GameObject guitar;
    public GameObject tracklist;
    [SerializeField]
    private FX
        fx;

    [Header("Экраны")] public CanvasGroup menuCanvasGroup;
    public CanvasGroup chooseCanvasGroup;
    public CanvasGroup gameCanvasGroup;

    [Header("Меню")] public Text policyText;

    [Header("Выбор итема")] public System.Collections.Generic.List<Button> lockBtnList;

    [Header("Ресурсы и Объекты")] public System.Collections.Generic.List<Button> guitarBtnList;

    public System.Collections.Generic.List<Button> guitarModeBtnList;
    public System.Collections.Generic.List<Sprite> guitarBtnSpriteList;

    [Header("Прочее")] public string urlMoreGames;
    public string urlPolicy;
    public string iOSMoreGamesUrl;

    [Header("Audios")] [SerializeField] private float fade;
    [SerializeField]
    private AudioClip
        showPopup,
        closePopup;

    [Header("Звуки")]
    public AudioSource
        clickSnd;

    public static UI instance;

    /// <summary>
    /// This property is write-only; setting it swaps the background sprite.
    /// </summary>
    Sprite  back { set { background.sprite = value; } }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Only the first time the menu is hidden, its music fades out over fade seconds, then
        // stops and gets its volume set back to 1 for the next Play.
        menuCanvasGroup.gameObject.OnDisableAsObservable().First().Subscribe(_ =>
        {
            GetComponent<AudioSource>().DOFade(0, fade).OnComplete(() =>
            {
                GetComponent<AudioSource>().Stop();
                GetComponent<AudioSource>().volume = 1;
            });
        });

        fxPopup.OnEnableAsObservable().Select(_ => showPopup)
            .Merge(fxPopup.OnDisableAsObservable().Select(_ => closePopup))
            .Subscribe(clickSnd.PlayOneShot);

        // Each time play is enabled, a new watch on the track list opening starts, and it ends
        // when play is disabled. Switch drops the old watch, so the open sound plays only while
        // play is active. The close sound plays on any track list disable.
        play.OnEnableAsObservable().Select(_ => tracklist.OnEnableAsObservable().TakeUntil(play.OnDisableAsObservable())).Switch().Select(_ => showPopup)
            .Merge(tracklist.OnDisableAsObservable().Select(_ => closePopup))
            .Subscribe(clickSnd.PlayOneShot);

        // Leaving either the track player or the strum view resets the FX sliders; this stops once
        // fx is disabled.
        play.OnDisableAsObservable().Merge(guitar.OnDisableAsObservable()).TakeUntilDisable(fx).Subscribe(_ => fx.ResetSliders());
    }

    public void init()
    {

        // This must come before btnChoose and btnChooseMode, which write to game.
        game = Guitar.Game.instance;
        rxSubscribe();

        if (Application.systemLanguage == SystemLanguage.Russian)
        {
            policyText.text = "Политика Конфиденциальности";
        }

        btnChoose(0);
        btnChooseMode(0);
    }
    private void rxSubscribe()
    {
        fxPopup.OnEnableAsObservable().Select(_ => active)
            .Merge(fxPopup.OnDisableAsObservable().Select(_ => idle))
            .Subscribe(s => showFXPopup.image.sprite = s)
            .AddTo(this);

        play.OnEnableAsObservable()
            .Merge(play.OnDisableAsObservable())
            .Subscribe(_ =>
            {
                if (tracklist != null)
                {
                    // The track list follows play's active state. It fades in over 0.3 s when
                    // shown and drops straight to alpha 0 when hidden, so each new showing fades
                    // from zero.
                    tracklist.SetActive(play.activeInHierarchy);
                    if (play.activeInHierarchy)
                        tracklist.GetComponent<CanvasGroup>().DOFade(1, .3f);
                    else
                        tracklist.GetComponent<CanvasGroup>().alpha = 0;
                }
            }).AddTo(this);
    }

    public void btnPlay()
    {
        clickSnd.Play();
        changeScreen(chooseCanvasGroup, menuCanvasGroup, 1);
    }

    public void btnMoreGames()
    {
        Application.OpenURL(urlMoreGames);
    }

    public void btnPolicy()
    {
        Application.OpenURL(urlPolicy);
    }

    public void btnChoose(int num)
    {
        // num indexes both backs and guitarBtnList, so the two lists must share one order;
        // elsewhere 2 means bass.
        back = backs[num];
        game.choose = num;

        // Every button's picture slides down to -75, and then the chosen one is sent back up to 0
        // over 0.3 s.
        foreach (var item in guitarBtnList)
            item.gameObject.Child("Mask")
                .Child("Guitar")
                .GetComponent<RectTransform>()
                .DOAnchorPosY(-75, .3f);
        guitarBtnList[num].gameObject.Child("Mask")
            .Child("Guitar")
            .GetComponent<RectTransform>()
            .DOAnchorPosY(0, .3f);
    }

    public void btnChooseMode(int num)
    {
        game.mode = num;

        // This follows the same pattern as btnChoose, using -104 for idle and -50 for the chosen
        // mode.
        foreach (var item in guitarModeBtnList)
            item.gameObject.Child("Mask")
                .Child("Guitar")
                .GetComponent<RectTransform>()
                .DOAnchorPosY(-104, .3f);
        guitarModeBtnList[num].gameObject.Child("Mask")
            .Child("Guitar")
            .GetComponent<RectTransform>()
            .DOAnchorPosY(-50, .3f);
    }

    public void btnBack()
    {
        changeScreen(menuCanvasGroup, gameCanvasGroup, 1);
    }

    public void btnBack2()
    {
        changeScreen(menuCanvasGroup, chooseCanvasGroup, 1);
    }

    public void changeScreen(CanvasGroup show, CanvasGroup hide, int mode = 0)
    {
        AdmobController.SceneLoading();
        // Mode 0 swaps the screens at once. Mode 1 fades show in over 0.3 s while hide fades out
        // in half that time and is deactivated at the end. Any other mode only calls
        // AdmobController.SceneLoading.
        switch (mode)
        {
            case 0:
            {
                hide.alpha = 0;
                show.alpha = 1;
                hide.gameObject.SetActive(false);
                show.gameObject.SetActive(true);
            }
                break;
            case 1:
            {
                // Alpha goes to 0 before activation so the screen doesn't flash at full opacity.
                show.alpha = 0;
                show.gameObject.SetActive(true);
                show.DOFade(1, .3f);
                hide.DOFade(0, 0.15f).OnComplete(() =>
                {
                    hide.gameObject.SetActive(false);
                });
            }
                break;
        }
    }

    public void applyChoose()
    {
        changeScreen(gameCanvasGroup, chooseCanvasGroup, 1);
        // choose picks the sound set and the background. Mode 0 shows the strum view and calls its
        // init; any other mode shows the track player, set to bass when choose is 2.
        MIDIPlayer.inst = game.soundList[game.choose];
        game.gitar.bgImage.sprite = game.gitar.bgSpriteList[game.choose];

        if (game.mode == 0)
        {
            game.gitar.gameObject.SetActive(true);
            game.play.gameObject.SetActive(false);
            game.gitar.init();
        }
        else
        {
            game.play.instrument = game.choose == 2 ? Guitar.Instrument.Bass : Guitar.Instrument.Guitar;
            game.play.gameObject.SetActive(true);
            game.gitar.gameObject.SetActive(false);
        }
    }

    public void btnSound()
    {
        Preferences.soundEnabled.Value = !Preferences.soundEnabled.Value;
    }

    public void btnVibro()
    {
        Preferences.vibrationEnabled.Value = !Preferences.vibrationEnabled.Value;
    }

    public void Click()
    {
        clickSnd.Play();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the FX popup first, then the rx popup, then steps back one screen; on
            // the menu it quits.
            if (fxPopup.activeSelf)
                fxPopup.SetActive(false);
            else if (game.rxPopup.gameObject.activeSelf)
                game.rxPopup.Close();
            else if (menuCanvasGroup.gameObject.activeSelf)
                Application.Quit();
            else if (chooseCanvasGroup.gameObject.activeSelf)
            {
                changeScreen(menuCanvasGroup, chooseCanvasGroup, 1);
            }
            else if (gameCanvasGroup.gameObject.activeSelf)
                changeScreen(menuCanvasGroup, gameCanvasGroup, 1);
        }
    }

}
