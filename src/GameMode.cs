/*
 * Runs one round of a drink-filling game. Holding a liquid button streams particles into a glass
 * from one or two sources, the fruit pad drops fruit objects, and device tilt sets 2D gravity so
 * the player can tip the contents out. Any particle or fruit that passes |y| 13 or |x| 9 is
 * destroyed and counted out. When a glass that reached 80% drains back to zero, coins are paid and
 * the round restarts through SetEnd then SetStart. Lifetime subscriptions go into dis, while the
 * per-press pour interval goes into disBtn so that releasing the button stops only the pour.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

public class GameMode : MonoBehaviour {
    /// <summary>
    /// Shared state used here: drink and fruit database, chosen drink index, reactive coin value,
    /// save data and the purchase/ad popup.
    /// </summary>
    public Game game;

    [Header ("UI")]
    public Image liquidBtnImage;
    public Image liquidBtnImage2;
    public Image fruitImage;
    public Image fruitImage2;
    public Button cameraBtn;
    public Button restartBtn;
    public Button addFruitBtn;
    public Text coinText;
    public Text whyText;

    [Header ("Ресурсы Объекты")]
    public WebCamera webCam;

    public LiquidParticle liquidParticlePrefab;
    public Transform liquidTrans;
    public RectTransform fruitsPadRect;
    /// <summary>
    /// Indexed like game.db.fruit and game.dataSave.fruitLockL: button i drops, buys or unlocks
    /// fruit i.
    /// </summary>
    public List<Button> fruitPadItemBtnL;
    public Transform fruitsTrans;
    /// <summary>
    /// Sprite 1 is shown while the camera is enabled and sprite 0 while it is disabled;
    /// addFruitSpriteL follows the same rule for the fruit pad.
    /// </summary>
    public List<Sprite> cameraSpriteL;
    public List<Sprite> addFruitSpriteL;

    [Header ("Параметры Настройки")]
    public int maxLiquidCount = 100;
    public int maxFruitCount = 8;
    public Transform liquidStartTrans;
    public Transform liquidStartTrans2;
    public Transform fruitStartTrans;
    /// <summary>
    /// Liquid particles alive in the glass: it goes up by one per poured particle and down by one
    /// when a particle leaves the bounds.
    /// </summary>
    public IntReactiveProperty currentLiquidCount;
    /// <summary>
    /// Liquid left in source 1, refilled to maxLiquidCount one second after it reaches zero;
    /// currentFruitLiquidCount2 does the same for source 2.
    /// </summary>
    public IntReactiveProperty currentFruitLiquidCount;
    public IntReactiveProperty currentFruitLiquidCount2;
    /// <summary>
    /// Set when the glass reaches 80%; only then does draining to zero end the round with a payout.
    /// </summary>
    public bool isFullGlass;
    /// <summary>
    /// Stays true until a coin-earning fruit leaves the screen; the round-end payout is 3 coins
    /// while it is true and 1 otherwise.
    /// </summary>
    public bool isFruitEmpty;
    /// <summary>
    /// Plain int of live fruit, capped by maxFruitCount in btnFruitChoose.
    /// </summary>
    public int currentFruitCount;
    public Vector3ReactiveProperty accelV3;
    public BoolReactiveProperty isFruitPad;

    /// <summary>
    /// dis holds everything for the enabled lifetime; disBtn holds only the running pour interval.
    /// </summary>
    CompositeDisposable dis;
    CompositeDisposable disBtn;

    /// <summary>
    /// Everything is rebuilt on each enable; OnDisable clears dis and disBtn, so enabling
    /// again does not stack subscriptions or keep a held pour running.
    /// </summary>
    void OnEnable () {
        dis = new CompositeDisposable ();
        disBtn = new CompositeDisposable ();
        // Coin is mirrored into COIN before the subscriptions below, so the coin text shows it as
        // soon as it subscribes.
        game.dataSave = game.LoadProgress ();
        game.COIN.Value = game.dataSave.coin;
        // Resets counters before subscribing, so each subscriber first sees the fresh round
        // values.
        SetEnd ();
        SetStart ();

        // настроить жидкость 1 или 2
        if (game.db.drinks[game.choose].isTwoFruit) {
            // Two-source drinks place the buttons at -150 and +150 local x, using zero-duration
            // tweens.
            liquidBtnImage.transform.DOLocalMoveX (-150, 0);
            liquidBtnImage2.transform.DOLocalMoveX (150, 0);
            liquidBtnImage2.gameObject.SetActive (true);
        } else {
            liquidBtnImage2.gameObject.SetActive (false);
            liquidBtnImage.transform.DOLocalMoveX (0, 0);
        }

        // монетки
        game.COIN.Subscribe (x => {
            coinText.text = x.ToString ();
        }).AddTo (dis);

        // панель сортов фруктов включена выключена
        isFruitPad.Subscribe (b => {
            addFruitBtn.image.sprite = addFruitSpriteL[b ? 1 : 0];
            fruitsPadRect.gameObject.SetActive (b);
            if (b) {
                ShowFruitPad ();
            }
        }).AddTo (dis);

        // камера включена выключена
        Preferences.cameraEnabled.Subscribe (b => {
            cameraBtn.image.sprite = cameraSpriteL[b ? 1 : 0];
            webCam.gameObject.SetActive (b);
        }).AddTo (dis);

        // кнопка сортов фруктов
        addFruitBtn.OnClickAsObservable ().Subscribe (_ => {
            VSound.Tap ();
            isFruitPad.Value = !isFruitPad.Value;
        }).AddTo (dis);

        // кнопка камеры
        cameraBtn.OnClickAsObservable ().Subscribe (_ => {
            VSound.Tap ();
            Preferences.cameraEnabled.Value = !Preferences.cameraEnabled.Value;
        }).AddTo (dis);

        // кнопки сортов фруктов
        for (int i = 0; i < fruitPadItemBtnL.Count; i++) {
            // Copies the loop index so each click closure keeps its own fruit number, not the
            // final value of i.
            int ii = i;
            fruitPadItemBtnL[i].OnClickAsObservable ().Subscribe (_ => {
                btnFruitChoose (ii);
            }).AddTo (dis);
        }

        // жидкость 1 настройка
        currentFruitLiquidCount.Subscribe (x => {
            // Picks the fruit sprite from the remaining amount. With a maximum of 100, 80 picks
            // sprite 0, 60 picks sprite 1 and 30 picks sprite 2. Below 25 the last sprite stays,
            // and the image hides only at 0.
            if (x >= maxLiquidCount * 0.75f) {
                fruitImage.sprite = game.db.drinks[game.choose].fruitSpriteL[0];
            } else if (x >= maxLiquidCount * 0.5f) {
                fruitImage.sprite = game.db.drinks[game.choose].fruitSpriteL[1];
            } else if (x >= maxLiquidCount * 0.25f) {
                fruitImage.sprite = game.db.drinks[game.choose].fruitSpriteL[2];
            }

            fruitImage.gameObject.SetActive (x > 0);

            if (x <= 0) {
                // через 1 сек загрузить новую жидкость.
                Observable.Timer (TimeSpan.FromSeconds (1)).Subscribe (_ => {
                    // The timer is added to dis so that disabling cancels a pending refill.
                    currentFruitLiquidCount.Value = maxLiquidCount;
                }).AddTo (dis);
            }

            // Button width and fruit alpha go from 0.6 when empty to 1.0 when full; for example,
            // 50 of 100 gives 0.8.
            liquidBtnImage.transform.DOScaleX (0.6f + 0.4f * ((float) x / maxLiquidCount), 0.1f); // анимация жидкости кнопки
            fruitImage.DOFade (0.6f + 0.4f * ((float) x / maxLiquidCount), 0.1f);
        }).AddTo (dis);

        // жидкость 2 настройка
        if (game.db.drinks[game.choose].isTwoFruit) {
            currentFruitLiquidCount2.Subscribe (x => {
                if (x >= maxLiquidCount * 0.75f) {
                    fruitImage2.sprite = game.db.drinks[game.choose].fruitSpriteL2[0];
                } else if (x >= maxLiquidCount * 0.5f) {
                    fruitImage2.sprite = game.db.drinks[game.choose].fruitSpriteL2[1];
                } else if (x >= maxLiquidCount * 0.25f) {
                    fruitImage2.sprite = game.db.drinks[game.choose].fruitSpriteL2[2];
                }

                fruitImage2.gameObject.SetActive (x > 0);

                if (x <= 0) {
                    // через 1 сек загрузить новую жидкость.
                    Observable.Timer (TimeSpan.FromSeconds (1)).Subscribe (_ => {
                        currentFruitLiquidCount2.Value = maxLiquidCount;
                    }).AddTo (dis);
                }

                liquidBtnImage2.transform.DOScaleX (0.6f + 0.4f * ((float) x / maxLiquidCount), 0.1f); // анимация жидкости кнопки
                fruitImage2.DOFade (0.6f + 0.4f * ((float) x / maxLiquidCount), 0.1f);
            }).AddTo (dis);
        }

        // кнопка наливания жидкости 1
        liquidBtnImage.OnPointerDownAsObservable ().Subscribe (_ => {
            // Each press starts a 10 ms interval that emits one particle per tick; it runs in
            // disBtn until pointer up.
            if (currentLiquidCount.Value < maxLiquidCount && currentFruitLiquidCount.Value > 0) {
                VSound.Play ("juice_in", true);

                whyText.gameObject.SetActive (false);

                Observable.Interval (TimeSpan.FromSeconds (0.01f))
                        .Subscribe (__ => {
                            // The limits are checked again on every tick; when they fail, only the
                            // sound pauses and the interval keeps ticking until release.
                            if (currentLiquidCount.Value < maxLiquidCount && currentFruitLiquidCount.Value > 0) {
                                LiquidParticle p = Instantiate (liquidParticlePrefab);
                                p.transform.SetParent (liquidTrans);
                                // Adds a tiny ±0.001 x jitter so that successive particles don't
                                // stack exactly.
                                p.transform.position = liquidStartTrans.position + Vector3.right * UnityEngine.Random.Range (-0.001f, 0.001f);
                                // One unit moves from the source to the glass per particle.
                                currentLiquidCount.Value++;
                                currentFruitLiquidCount.Value--;
                                p.rigid.velocity = Vector2.down * 10;
                                p.transform.localScale = Vector3.one * 0.8f;

                                p.renderer.material.SetColor ("_Color", game.db.drinks[game.choose].color);
                                p.sprite.color = game.db.drinks[game.choose].color;

                                // The particle first shrinks from 0.8 to 0.3 over 0.25 s, then
                                // grows to 1 over 0.35 s.
                                DOTween.Sequence ().Append (p.transform.DOScale (0.3f, 0.25f)).Append (p.transform.DOScale (1, 0.35f));

                                // Position is polled every frame; leaving |y| < 13, |x| < 9 counts
                                // as spilled, so the glass count drops and the pour-out sound
                                // plays.
                                p.transform.ObserveEveryValueChanged (t => t.position)
                                    .Subscribe (pp => {
                                        if (Mathf.Abs (pp.y) >= 13 || Mathf.Abs (pp.x) >= 9) {
                                            currentLiquidCount.Value--;
                                            Destroy (p.gameObject);
                                            LiquidOut ();
                                        }
                                    }).AddTo (dis);

                                // At 80% (80 of 100) the glass is marked full, and every fruit
                                // already in it becomes coin-earning.
                                if (currentLiquidCount.Value >= maxLiquidCount * 0.8f) {
                                    isFullGlass = true;
                                    foreach (var item in fruitsTrans.GetComponentsInChildren<FruitParticle> ()) {
                                        item.isGetCoin = true;
                                    }
                                }
                            } else {
                                VSound.Pause ("juice_in");
                            }
                        }).AddTo (disBtn);
            }
        }).AddTo (dis);

        // кнопка наливания жидкости 2
        if (game.db.drinks[game.choose].isTwoFruit) {
            // Mirrors source 1 but uses liquidStartTrans2, currentFruitLiquidCount2 and color2;
            // both sources fill the same glass count.
            liquidBtnImage2.OnPointerDownAsObservable ().Subscribe (_ => {
                if (currentLiquidCount.Value < maxLiquidCount && currentFruitLiquidCount2.Value > 0) {
                    VSound.Play ("juice_in", true);

                    whyText.gameObject.SetActive (false);

                    Observable.Interval (TimeSpan.FromSeconds (0.01f))
                            .Subscribe (__ => {
                                if (currentLiquidCount.Value < maxLiquidCount && currentFruitLiquidCount2.Value > 0) {
                                    LiquidParticle p = Instantiate (liquidParticlePrefab);
                                    p.transform.SetParent (liquidTrans);
                                    p.transform.position = liquidStartTrans2.position + Vector3.right * UnityEngine.Random.Range (-0.001f, 0.001f);
                                    currentLiquidCount.Value++;
                                    currentFruitLiquidCount2.Value--;
                                    p.rigid.velocity = Vector2.down * 10;
                                    p.transform.localScale = Vector3.one * 0.8f;

                                    p.renderer.material.SetColor ("_Color", game.db.drinks[game.choose].color2);
                                    p.sprite.color = game.db.drinks[game.choose].color2;

                                    DOTween.Sequence ().Append (p.transform.DOScale (0.3f, 0.25f)).Append (p.transform.DOScale (1, 0.35f));

                                    p.transform.ObserveEveryValueChanged (t => t.position)
                                        .Subscribe (pp => {
                                            if (Mathf.Abs (pp.y) >= 13 || Mathf.Abs (pp.x) >= 9) {
                                                currentLiquidCount.Value--;
                                                Destroy (p.gameObject);
                                                LiquidOut ();
                                            }
                                        }).AddTo (dis);

                                    if (currentLiquidCount.Value >= maxLiquidCount * 0.8f) {
                                        isFullGlass = true;
                                        foreach (var item in fruitsTrans.GetComponentsInChildren<FruitParticle> ()) {
                                            item.isGetCoin = true;
                                        }
                                    }
                                } else {
                                    VSound.Pause ("juice_in");
                                }
                            }).AddTo (disBtn);
                }
            }).AddTo (dis);
        }

        // заполнились банки
        currentLiquidCount.Subscribe (x => {
            // This fires only when the glass drains to zero after being full, which means every
            // particle has left the bounds. It pays 3 coins if no fruit coins were collected, else
            // 1, then clears the leftover fruit and resets.
            if (x == 0 && isFullGlass) {
                game.COIN.Value += isFruitEmpty ? 3 : 1;
                game.dataSave.coin = game.COIN.Value;
                SetEnd ();
                SetStart ();
            }
        }).AddTo (dis);

        // кнопка жидкости нажата, а теперь нет
        liquidBtnImage.OnPointerUpAsObservable ().Subscribe (_ => {
            // Clear disposes the pour interval but leaves disBtn usable for the next press.
            VSound.Pause ("juice_in");
            disBtn.Clear ();
        }).AddTo (dis);

        // кнопка жидкости нажата, а теперь нет
        liquidBtnImage2.OnPointerUpAsObservable ().Subscribe (_ => {
            VSound.Pause ("juice_in");
            disBtn.Clear ();
        }).AddTo (dis);

        // рестарт
        restartBtn.OnClickAsObservable ().Subscribe (_ => {
            VSound.Tap ();
            SetEnd ();
            SetStart ();
        }).AddTo (dis);

        // Every 0.1 s gravity follows the tilt scaled by 10; holding the phone upright reads about
        // (0, -1), which gives (0, -10).
        Observable.Interval (TimeSpan.FromSeconds (0.1f)).Subscribe (_ => {
            Physics2D.gravity = new Vector2 (accelV3.Value.x, accelV3.Value.y) * 10;
        }).AddTo (dis);

        // ускорение
        Observable.EveryUpdate ().Buffer (3).Subscribe (_ => {
            accelV3.Value = Input.acceleration;
        }).AddTo (dis);
    }

    // нажатие кнопки какого то фрукта из списка
    private void btnFruitChoose (int num) {
        // An unlocked fruit drops if there is room; a locked one opens either a buy popup or an ad
        // popup.
        if (!game.dataSave.fruitLockL[num]) {
            if (currentFruitCount < maxFruitCount) {
                // Below 10% fill, fruits 0–2 play "ice_1" to "ice_3" and the rest play
                // "juice_any"; a fuller glass plays a splash instead.
                if (currentLiquidCount.Value < maxLiquidCount * 0.1f) {
                    if (num > 2) { // произвольный фрукт
                        VSound.Play ("juice_any", false);
                    } else {
                        VSound.Play ("ice_" + (num + 1), false);
                    }
                } else {
                    VSound.Play ("juice_splash", false);
                }
                GameObject p = Instantiate (game.db.fruit[num].prefabObj);
                p.transform.SetParent (fruitsTrans);
                p.transform.localScale = Vector3.one;
                // The fruit spawns within ±3 x of fruitStartTrans and is thrown down at speed 10.
                p.transform.position = fruitStartTrans.position + Vector3.right * UnityEngine.Random.Range (-3f, 3f);
                p.GetComponent<Rigidbody2D> ().velocity = Vector2.down * 10;
                currentFruitCount++;

                FruitParticle fruitPart = p.GetComponent<FruitParticle> ();
                // A fruit dropped into a glass already at 80% earns coins straight away; earlier
                // fruit get the flag from the pour loop.
                fruitPart.isGetCoin = (currentLiquidCount.Value >= maxLiquidCount * 0.8f);

                p.transform.ObserveEveryValueChanged (t => t.position)
                    .Subscribe (pp => {
                        // On leaving the bounds, a coin-earning fruit pays its coin value and
                        // clears isFruitEmpty, which lowers the round-end payout from 3 to 1.
                        if (Mathf.Abs (pp.y) >= 13 || Mathf.Abs (pp.x) >= 9) {
                            currentFruitCount--;
                            if (fruitPart.isGetCoin) {
                                game.COIN.Value += fruitPart.coin;
                                game.dataSave.coin = game.COIN.Value;
                                isFruitEmpty = false;
                            }
                            Destroy (p.gameObject);
                        }
                    }).AddTo (dis);
            }
        } else {
            VSound.Tap ();
            // Drops the handlers from any earlier popup so a stale confirmation can't act on this
            // fruit.
            game.adsDisposible.Clear ();
            // If the player can afford the fruit, popup mode 2 offers the purchase: OK unlocks it,
            // deducts the cost, saves and refreshes the pad.
            if (game.COIN.Value >= game.db.fruit[num].cost) {
                game.rxPopup.init (2, game.db.fruit[num].cost);
                game.rxPopup.isPressedOkBtn.Where (b => b).Subscribe (_ => {
                    game.dataSave.fruitLockL[num] = false;
                    game.COIN.Value -= game.db.fruit[num].cost;
                    game.dataSave.coin = game.COIN.Value;
                    game.SaveProgress (game.dataSave);
                    ShowFruitPad ();
                    game.rxPopup.gameObject.SetActive (false);
                }).AddTo (game.adsDisposible);
            } else {
                // Otherwise popup mode 1 offers an ad; a Finished result grants coinForAds and
                // saves, but the fruit stays locked.
                game.rxPopup.init (1, game.db.fruit[num].cost);
                // Take(1) comes before Where, so only the first result counts; a skipped or failed
                // ad grants nothing.
                game.rxPopup.getResult.Take (1).Where (r => r == ShowResult.Finished).Subscribe (_ => {
                    game.COIN.Value += game.db.coinForAds;
                    game.dataSave.coin = game.COIN.Value;
                    game.SaveProgress (game.dataSave);
                    game.rxPopup.gameObject.SetActive (false);
                }).AddTo (game.adsDisposible);
            }
        }
    }

    // показать панель выбора фруктов
    private void ShowFruitPad () {
        // Locked entries get the fruit cost written into their "cost" child; unlocked entries hide
        // their "cost" and "coin" children.
        for (int i = 0; i < fruitPadItemBtnL.Count; i++) {
            if (game.dataSave.fruitLockL[i]) {
                VLab.findChildObj (fruitPadItemBtnL[i].transform, "cost").GetComponent<Text> ().text = game.db.fruit[i].cost.ToString ();
                VLab.findChildObj (fruitPadItemBtnL[i].transform, "lock").SetActive (false);
            } else {
                VLab.findChildObj (fruitPadItemBtnL[i].transform, "lock").SetActive (false);
                VLab.findChildObj (fruitPadItemBtnL[i].transform, "cost").SetActive (false);
                VLab.findChildObj (fruitPadItemBtnL[i].transform, "coin").SetActive (false);
            }
        }
    }

    // звук выливания жидкости
    private void LiquidOut () {
        // Guarded by IsPlaying, so many particles leaving at once share one sound; the coroutine
        // pauses it about 0.5 s later.
        if (!VSound.IsPlaying ("juice_out")) {
            VSound.Play ("juice_out", false);
            StopCoroutine (nameof (crtLiquidOut));
            StartCoroutine (nameof (crtLiquidOut));
        }
    }

    // короутина
    System.Collections.IEnumerator crtLiquidOut () {
        // Subtracts the last frame's delta on each resume; the 0.01 s wait usually resumes the
        // next frame, so this takes about 0.5 s.
        float timeOut = 0.5f;
        while (true) {
            timeOut -= Time.deltaTime;
            if (timeOut <= 0) {
                VSound.Pause ("juice_out");
                break;
            }
            yield return new WaitForSeconds (0.01f);
        }
        yield return null;
    }

    // настройки в начале игры
    private void SetStart () {
        // Order matters: the glass count is zeroed before isFullGlass is cleared, so a restart
        // while the glass is full fires the payout subscriber first.
        currentLiquidCount.Value = 0;
        currentFruitCount = 0;
        currentFruitLiquidCount.Value = maxLiquidCount;
        currentFruitLiquidCount2.Value = maxLiquidCount;
        isFruitPad.Value = false;
        isFullGlass = false;
        isFruitEmpty = true;
        // The hint text stays visible until the first pour hides it.
        whyText.gameObject.SetActive (true);
    }

    // удалить все созданные объекты
    public void SetEnd () {
        // Destroys only the objects; the counters are reset by SetStart.
        VLab.destroyAllChild (liquidTrans);
        VLab.destroyAllChild (fruitsTrans);
    }

    /// <summary>
    /// Removes objects before clearing subscriptions, then stops and destroys every sound.
    /// </summary>
    private void OnDisable () {
        SetEnd ();
        dis.Clear ();
        disBtn.Clear ();
        VSound.StopAllSounds ();
        VSound.DestroyAllSounds ();
    }
}
