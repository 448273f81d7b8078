/*
 * Starts the current scene for solo play. It stores the chosen character, marks racing as off, and
 * creates a room in Photon's offline mode. Outside the Hub scene, it then starts each active
 * MovingObject.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class QuickLauncher : MonoBehaviourPunCallbacks
{
    [Header("Parameters")]
    private byte maxPlayersPerRoom = 8;

    public PlayerSettings.CharacterSelected characterSelect;

    private void Awake()
    {
        PlayerSettings.characterSelected = characterSelect;
        PhotonNetwork.AutomaticallySyncScene = true;

        FindObjectOfType<SonicManager>().isRacing = false;
        PlayOffline();
    }

    private void Start()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Hub")
        {
            foreach (MovingObject movingObj in FindObjectsOfType<MovingObject>())
            {
                movingObj.StartMoving();
            }
        }
    }

    private void PlayOffline()
    {
        // Offline mode is set before CreateRoom so the room is made locally, without a server
        // connection.
        PhotonNetwork.OfflineMode = true;
        CreateLocalRoom();
    }

    public void CreateLocalRoom()
    {
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = maxPlayersPerRoom });
    }
}
