/*
 * Drives the menu, drink-selection and game screens. Awake loads progress from PlayerPrefs into
 * dataSave, copies the coins into the reactive COIN, refreshes the selection buttons and wires the
 * handlers. Picking a locked drink opens rxPopup, which unlocks it for coins or after a finished
 * ad. dataSave and COIN are the shared state, and each change is written back through
 * SaveProgress. Screens swap through changeScreen, and Escape walks back through them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using System;
using UnityEngine.Advertisements;

public class Game:MonoBehaviour {
	
	public static Game instance;

	[Header("Контроллеры")]
	public RxPopup rxPopup;
	public VSharedPreferences preferences;
	public GameMode gameMode;
	public DataBase db;
	public DataSave dataSave;

	[Header("Настройки")]
	public IntReactiveProperty COIN;

	[Header ("Экраны")] 
	public CanvasGroup menuCanvasGroup;
	public CanvasGroup chooseCanvasGroup;
	public CanvasGroup gameCanvasGroup;
	[Header("Share")]
	public CanvasGroup shareCanvasGroup;
	public RectTransform shareRect;

	[Header("Выбор итема")]
	public List<Button> btnChooseL;
	public int choose;
	public Text coinText;
	
	[Header("Сcылки")]
	public string urlMoreGames;
	public string urlPolicy;
    [Header("UI")]
    public Text fpsText;

    // Множество для очистки подписок 
    public CompositeDisposable adsDisposible;

    void Awake ()
	{
		instance = this;
        preferences.init();

        // Order matters here: dataSave must exist before showChoose and rxSubscribe read it.
        dataSave = LoadProgress();
        COIN.Value = dataSave.coin;
        showChoose();
        rxSubscribe();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void rxSubscribe()
    {
        // Holds the popup subscriptions and is cleared before each new popup, so handlers from an
        // earlier popup stop firing.
        adsDisposible = new CompositeDisposable();
        CompositeDisposable cd = new CompositeDisposable();
        // cheat
        if (GameObject.Find("cheatBtn"))
        {
            Image cheatBtn = GameObject.Find("cheatBtn").GetComponent<Image>();
            // Holding cheatBtn for five seconds unlocks every drink, and releasing it earlier
            // clears cd, which cancels the timer. The change is written at the next SaveProgress.
            cheatBtn.OnPointerDownAsObservable().Subscribe(_ =>
            {
                Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(__ =>
                {
                    for (int i = 0; i < dataSave.drinksLockL.Count; i++)
                    {
                        dataSave.drinksLockL[i] = false;
                    }
                }).AddTo(cd);
            }).AddTo(this);

            cheatBtn.OnPointerUpAsObservable().Subscribe(_ =>
            {
                cd.Clear();
            }).AddTo(this);
        }

        // FPS текст
        fpsText.enabled = false;

        
        // При возврате в меню сохраняем прогресс
        menuCanvasGroup.gameObject.OnEnableAsObservable().Subscribe(_ =>
        {
            // Runs whenever the menu becomes enabled, including through both back buttons: it
            // turns the webcam off and saves the current coins.
            gameMode.webCam.gameObject.SetActive(false);
            dataSave.coin = COIN.Value;
            SaveProgress(dataSave);
        }).AddTo(this);


        // Клики по кнопкам
        for (int i = 0; i < btnChooseL.Count; i++) {
			// Copies i so each closure keeps its own index, because capturing i directly would
			// give every button the final loop value.
			int ii = i;
			btnChooseL [i].OnClickAsObservable ().Subscribe (_ => {
				btnChoose (ii);
			}).AddTo (this);
		}

        // ReactiveProperty emits its current value on subscribe, so coinText is filled at once and
        // then follows every change.
        COIN.Subscribe(x =>
        {
            coinText.text = x.ToString();
        }).AddTo(this);
    }
	
	/// <summary>
	/// An unlocked drink opens the game screen, and a locked one opens one of three popups chosen
	/// by its cost and the coin balance.
	/// </summary>
	public void btnChoose(int num) {
		VSound.Tap();
        choose = num;
        if (!dataSave.drinksLockL[num])
        {
            applyChoose();
            changeScreen(gameCanvasGroup, chooseCanvasGroup, 1);
        }
        else
        {
            adsDisposible.Clear();
            // Если открывается только за просмотр рекламы
            if (db.drinks[num].cost == -1)
            {
                rxPopup.init(3, 0);

                // Take(1) looks only at the first ad result, so a skipped ad leaves the drink
                // locked.
                rxPopup.getResult.Take(1).Where(r => r == ShowResult.Finished).Subscribe(_ =>
                {
                    rxPopup.gameObject.SetActive(false);
                    dataSave.drinksLockL[num] = false;
                    SaveProgress(dataSave);
                    showChoose();
                }).AddTo(adsDisposible);
            }
            else
            // Если хватает монет
            if (COIN.Value >= db.drinks[num].cost)
            {
                // Example: with COIN at 100 and a cost of 60, OK sets COIN to 40, unlocks the
                // drink and saves. This subscription stays live until adsDisposible is next
                // cleared.
                rxPopup.init(2, db.drinks[num].cost);
                rxPopup.isPressedOkBtn.Where(b => b == true).Subscribe(_ =>
                {
                    dataSave.drinksLockL[num] = false;
                    COIN.Value -=  db.drinks[num].cost;
                    dataSave.coin = COIN.Value;
                    SaveProgress(dataSave);
                    showChoose();
                    rxPopup.gameObject.SetActive(false);
                }).AddTo(adsDisposible);

            }
            else
            {
                // With too few coins, a finished ad adds coinForAds but unlocks nothing, so the
                // drink needs another tap.
                rxPopup.init(1, db.drinks[num].cost);
                rxPopup.getResult.Take(1).Where(r => r == ShowResult.Finished).Subscribe(_ =>
                {
                    COIN.Value += db.coinForAds;
                    dataSave.coin = COIN.Value;
                    SaveProgress(dataSave);
                    rxPopup.gameObject.SetActive(false);
                }).AddTo(adsDisposible);
            }
        }       
    }

	// Кнопка назад из игрового экрана на выбор меню
	public void btnBack() {
		VSound.Tap();
		changeScreen(menuCanvasGroup, gameCanvasGroup,1);
	}
	// Кнопка назад с экрана выбора меню
	public void btnBack2() {
		VSound.Tap();
		changeScreen(menuCanvasGroup, chooseCanvasGroup,1);
	}


    /// <summary>
    /// Each call first runs SceneLoading. Mode 0 swaps instantly, mode 1 cross-fades over 0.3 s,
    /// and any other mode changes neither group.
    /// </summary>
    public void changeScreen(CanvasGroup show, CanvasGroup hide, int mode = 0)
    {
		AdmobController.Instance.SceneLoading ();
        switch (mode)
        {
            case 0:
                hide.alpha = 0;
                show.alpha = 1;
                hide.gameObject.SetActive(false);
                show.gameObject.SetActive(true);
                break;

            case 1:
                // The shown group starts transparent so it fades in from zero, and the hidden
                // group is deactivated only after its fade ends, which is why Update checks alpha
                // == 1.
                show.alpha = 0;
                show.gameObject.SetActive(true);
                show.DOFade(1, 0.3f);
                hide.DOFade(0, 0.3f).OnComplete(() =>
                {
                    hide.gameObject.SetActive(false);
                });

                break;
        }

    }
	


	void applyChoose() {

    }

	public void showChoose()
    {
		// Indexes drinksLockL and db.drinks by button index, so both need at least
		// btnChooseL.Count entries. A locked drink with a positive cost shows its cost and hides
		// the lock. A locked drink with no positive cost hides its icon and cost. An unlocked
		// drink hides all three.
		for (int i = 0; i < btnChooseL.Count; i++)
        {
            if (dataSave.drinksLockL[i])
            {
                if (db.drinks[i].cost > 0)
                {
                    VLab.findChildObj(btnChooseL[i].transform, "cost").GetComponent<Text>().text = db.drinks[i].cost.ToString();
                    VLab.findChildObj(btnChooseL[i].transform, "lock").SetActive(false);
                }
                else
                {
                    VLab.findChildObj(btnChooseL[i].transform, "icon").SetActive(false);
                    VLab.findChildObj(btnChooseL[i].transform, "cost").SetActive(false);
                }
            }
            else
            {
                VLab.findChildObj(btnChooseL[i].transform, "icon").SetActive(false);
                VLab.findChildObj(btnChooseL[i].transform, "cost").SetActive(false);
                VLab.findChildObj(btnChooseL[i].transform, "lock").SetActive(false);
            }
        }
    }

    // На экран выбора
    public void btnPlay()
    {
        VSound.Tap();
        changeScreen(chooseCanvasGroup, menuCanvasGroup,1);
    }

    // Ещё игры
    public void btnMoreGames()
    {
        Application.OpenURL(urlMoreGames);
    }

    // Политика
    public void btnPolicy()
    {
        Application.OpenURL(urlPolicy);
    }

    // Звук OnOff
    public void btnSound()
    {
		VSound.Tap();
		Preferences.soundEnabled.Value =! Preferences.soundEnabled.Value;
    }
    // Вибро OnOff
    public void btnVibro()
    {
		VSound.Tap();
		Preferences.vibrationEnabled.Value =! Preferences.vibrationEnabled.Value;
    }

	// Поделиться
	public void btnShare()
	{
		VSound.Tap();
		string url = "#lanberex http://share.example/app" ;
		// The name is Time.time in milliseconds with the dot stripped, so at 1.5 s it becomes
		// img_1500.
		string fn = "img_"+(UnityEngine.Time.time * 1000f).ToString().Replace(".",string.Empty);
		string t = LanguageController.GetString("iplay") + " "+LanguageController.GetString("inapp") + " "+ LanguageController.GetString("app_name") + " " + url;
		// The group goes transparent for the share call and returns to full opacity two frames
		// later.
		shareCanvasGroup.alpha = 0;
		GetComponent<Share>().OnShareTextWithImage(t,fn,shareRect);
		Observable.TimerFrame(2).Subscribe(_ =>
		{
			shareCanvasGroup.alpha = 1;
		});
	}

	// Сохранить
	public void btnSaveImage()
	{
		VSound.Tap();
		// The "u" format ends in Z and contains colons, so Z is dropped and each colon becomes an
		// underscore.
		string fn = "img_"+System.DateTime.Now.ToString("u").Replace("Z",string.Empty).Replace(":","_")+".png";
		string fp = "/"+LanguageController.GetString("app_name")+"/";
		shareCanvasGroup.alpha = 0;
		GetComponent<Share>().OnSaveImage(fp,fn);
		Observable.TimerFrame(2).Subscribe(_ =>
		{
			shareCanvasGroup.alpha = 1;
		});
	}
					
	// Показать рекламу за дополнительные монеты
	public void btnShowAds()
	{
		VSound.Tap();
        adsDisposible.Clear();
        rxPopup.init(0, 0);

        // Only a finished first ad result pays coinForAds and saves.
        rxPopup.getResult.Take(1).Where(r => r == ShowResult.Finished).Subscribe(_ =>
        {
            COIN.Value += db.coinForAds;
            dataSave.coin = COIN.Value;
            SaveProgress(dataSave);
            rxPopup.gameObject.SetActive(false);
        }).AddTo(adsDisposible);
    }
    

    public DataSave LoadProgress()
    {
        // On first run the defaults are built: items costing 0 start unlocked and all others
        // locked, so costs 0, 50, -1 give false, true, true. The defaults are saved at once, so
        // later calls take the load branch.
        if (!PlayerPrefs.HasKey("data"))
        {
            DataSave ds = new DataSave();

            ds.coin = 0;

            ds.drinksLockL = new List<bool>();
            ds.fruitLockL = new List<bool>();

            for (int i = 0; i < db.drinks.Count; i++)
            {
                ds.drinksLockL.Add(db.drinks[i].cost == 0 ? false : true);
            }
            for (int i = 0; i < db.fruit.Count; i++)
            {
                ds.fruitLockL.Add(db.fruit[i].cost == 0 ? false : true);
            }

            PlayerPrefsSerializer.Save("data", ds);

            return ds;
        }
        else
        {
            return (DataSave)PlayerPrefsSerializer.Load("data");
        }
    }

    public void SaveProgress(DataSave ds)
    {
        PlayerPrefsSerializer.Save("data", ds);
    }
    
    // Back
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (menuCanvasGroup.gameObject.activeSelf) {
				Application.Quit ();
				
			}
			// A screen is left only once it is fully visible, so a screen still mid-fade ignores
			// Escape.
			if (chooseCanvasGroup.gameObject.activeSelf && chooseCanvasGroup.alpha == 1) {
                btnBack2();
                rxPopup.gameObject.SetActive (false);
			}
			if (gameCanvasGroup.gameObject.activeSelf && gameCanvasGroup.alpha == 1) {
				btnBack ();
				
			}
		}
	}


	/// <summary>
	/// Wiping PlayerPrefs removes the data key, so the next LoadProgress rebuilds the default
	/// progress.
	/// </summary>
	[ContextMenu("Delete Prefs")]
	void deletePrefs()
	{
		PlayerPrefs.DeleteAll ();
	}
}
