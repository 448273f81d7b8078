/*
 * Fills a room list entry with a room's name and a player count shown as "(current/max)", so 2 of
 * 4 reads "(2/4)". The RoomInfo is kept in a public field.
 */
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class UIRoomButton : MonoBehaviour
{
    public TMP_Text roomNameText;
    public TMP_Text roomPlayerText;
    [HideInInspector] public RoomInfo roomInfo;

    public void SetRoom(string pRoomName, int pRoomPlayerCount, int pRoomPlayerMax, RoomInfo pRoomInfo)
    {
        roomNameText.text = pRoomName;
        roomPlayerText.text = "(" + pRoomPlayerCount + "/" + pRoomPlayerMax + ")";
        roomInfo = pRoomInfo;
    }
}
