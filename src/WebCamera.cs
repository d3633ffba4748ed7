using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, shows the phone's camera on this object's RawImage.
/// </summary>
public class WebCamera : MonoBehaviour {
    WebCamTexture camTexture;

    void OnEnable () {
        if (camTexture == null) {
            camTexture = new WebCamTexture ();
        }
        GetComponent<RawImage> ().texture = camTexture;
        camTexture.Play ();
    }

    void OnDisable () {
        camTexture.Stop ();
    }
}
