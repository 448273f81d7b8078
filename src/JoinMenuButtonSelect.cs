/*
 * Wires the room buttons under the content transform for controller navigation and joining. Each
 * button links to its neighbours above and below and to the back button on its right, and clicking
 * it passes its room info to the menu. When there are no buttons, an empty-list message is shown
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinMenuButtonSelect : MonoBehaviour
{
    public MenuScript menu;
    [Space]
    public ScrollRect scrollRect;
    public Selectable backButton;
    [Space]
    public GameObject emptyText;
    [Space]
    public RectTransform contentRectTransform;

    private void OnEnable()
    {
        // Puts the content 75 units down each time the menu is shown.
        contentRectTransform.anchoredPosition = Vector3.up * -75;
    }

    public void RefreshJoinList()
    {
        Debug.Log("REFRESH LIST");
        if (contentRectTransform.childCount > 0)
        {
            for (int i = 0; i < contentRectTransform.childCount; i++)
            {
                Navigation newNav = contentRectTransform.GetChild(i).GetComponent<Button>().navigation;

                if (i > 0)
                {
                    newNav.selectOnUp = contentRectTransform.GetChild(i - 1).GetComponent<Selectable>();
                }

                if (i < (contentRectTransform.childCount - 1))
                {
                    newNav.selectOnDown = contentRectTransform.GetChild(i + 1).GetComponent<Selectable>();
                }

                newNav.selectOnRight = backButton;

                contentRectTransform.GetChild(i).GetComponent<Button>().navigation = newNav;

                // A per-iteration copy, so each listener captures its own index instead of the
                // shared loop variable.
                int vIndex = i;
                contentRectTransform.GetChild(i).GetComponent<Button>().onClick.AddListener(() => menu.JoinRoom(contentRectTransform.GetChild(vIndex).GetComponent<UIRoomButton>().roomInfo));
            }

            emptyText.gameObject.SetActive(false);
        }
        else
        {
            emptyText.gameObject.SetActive(true);
        }
    }
}
