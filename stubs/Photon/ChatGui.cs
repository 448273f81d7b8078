// Stand-in for ChatGui, the chat window of Photon Chat's demo, which is not served here. There is no
// chat server behind it: ShowChannel selects the channel and writes its name into the window's Text.
using UnityEngine;
using UnityEngine.UI;

public class ChatGui : MonoBehaviour
{
    public Text CurrentChannelText;

    public string selectedChannelName;

    public void ShowChannel(string pChannelName)
    {
        selectedChannelName = pChannelName;
        if (CurrentChannelText != null) CurrentChannelText.text = pChannelName;
    }
}
