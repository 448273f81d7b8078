/*
 * A clickable list entry that stores a chat channel name, shows it in its child text, and asks the
 * scene's ChatGui to show that channel when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChannelSelector : MonoBehaviour, IPointerClickHandler
{
    public string Channel;

    public void SetChannel(string channel){
        this.Channel = channel;
        Text t = GetComponentInChildren<Text>();
        t.text = this.Channel;
    }

    public void OnPointerClick(PointerEventData eventData){
        FindObjectOfType<ChatGui>().ShowChannel(this.Channel);
    }
}
