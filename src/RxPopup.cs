using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UniRx;

/// <summary>
/// The one popup for buying and ads. Modes: 0 watch an ad for coins, 1 too few coins for cost (watch
/// an ad for coins), 2 buy for cost, 3 unlocks only by an ad.
/// </summary>
public class RxPopup : MonoBehaviour {
    public List<GameObject> panelL;
    public Text costText;
    public GameObject okBtn;
    public GameObject watchAdBtn;

    // Reset by init, so a subscription made after init sees no earlier press.
    public BoolReactiveProperty isPressedOkBtn;
    // No replay: a subscriber gets only the results of ads shown after it.
    public Subject<ShowResult> getResult = new Subject<ShowResult> ();

    public void init (int mode, int cost) {
        for (int i = 0; i < panelL.Count; i++) {
            panelL[i].SetActive (i == mode);
        }
        costText.text = cost.ToString ();
        okBtn.SetActive (mode == 2);
        watchAdBtn.SetActive (mode != 2);
        isPressedOkBtn.Value = false;
        gameObject.SetActive (true);
    }

    public void btnOk () {
        isPressedOkBtn.Value = true;
    }

    public void btnWatchAd () {
        ShowOptions options = new ShowOptions ();
        options.resultCallback = r => getResult.OnNext (r);
        Advertisement.Show ("rewardedVideo", options);
    }

    public void btnClose () {
        gameObject.SetActive (false);
    }
}
