/*
 * Each frame, in the editor too, shows a red warning in the description text while the Photon chat
 * app id is empty, and clears it once one is set.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ChatAppIdCheckerUI : MonoBehaviour
{
    public Text Description;

    public void Update() {
        if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat)) {
            if (this.Description != null) {
                this.Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
            }
        }
        else {
            if (this.Description != null) {
                this.Description.text = string.Empty;
            }
        }
    }
}
