using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// The start menu's link to Photon: connects, lists the lobby's rooms in the join menu, creates
/// or joins a room and sends the master to the Hub.
/// </summary>
public class SonicLauncher : MonoBehaviourPunCallbacks
{
    [Header("Parameters")]
    private byte maxPlayersPerRoom = 8;

    [Header("Menu")]
    public MenuScript menu;
    public JoinMenuButtonSelect joinMenu;
    [Space]
    public GameObject roomButtonPrefab;

    private void Awake()
    {
        // The others follow the master into each scene it loads.
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    public void PlayOnline()
    {
        PhotonNetwork.OfflineMode = false;
        PhotonNetwork.ConnectUsingSettings();
        // Shows "Connecting" until OnConnectedToMaster calls ExitConnectMenu.
        menu.GoToConnectMenu();
    }

    public override void OnConnectedToMaster()
    {
        // Offline mode also reports a connection, and it has no lobby nor connect menu.
        if (!PhotonNetwork.OfflineMode)
        {
            // The lobby is what sends the room list to the join menu.
            PhotonNetwork.JoinLobby();
            menu.ExitConnectMenu();
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        Transform vContent = joinMenu.contentRectTransform;

        // Destroy waits for the end of the frame, so the old buttons are detached first to leave
        // only the new ones for RefreshJoinList to count.
        for (int i = vContent.childCount - 1; i >= 0; i--)
        {
            GameObject vOldButton = vContent.GetChild(i).gameObject;
            vOldButton.transform.SetParent(null);
            Destroy(vOldButton);
        }

        foreach (RoomInfo vRoomInfo in roomList)
        {
            GameObject vRoomButton = Instantiate(roomButtonPrefab, vContent);
            vRoomButton.GetComponent<UIRoomButton>().SetRoom(vRoomInfo.Name, vRoomInfo.PlayerCount, vRoomInfo.MaxPlayers, vRoomInfo);
        }

        joinMenu.RefreshJoinList();
    }

    public void PlayOffline()
    {
        // Offline mode must be on before CreateRoom, so the room is made locally without any
        // server.
        PhotonNetwork.OfflineMode = true;
        CreateRoom();
    }

    public void CreateRoom()
    {
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = maxPlayersPerRoom });
    }

    public void JoinRoom(RoomInfo pRoomInfo)
    {
        PhotonNetwork.JoinRoom(pRoomInfo.Name);
    }

    public override void OnJoinedRoom()
    {
        // Only the master loads; AutomaticallySyncScene brings the others along.
        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.LoadLevel("Hub");
        }
    }

    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }
}
