using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuMapSelectionButtons : MonoBehaviour
{
    // Hub host have different menu by pressing pause, this script configure that menu
    public GameObject hubButtonsRoot;

    /// <summary>
    /// Shows the host-only buttons under hubButtonsRoot when pIsMaster is true and hides them
    /// otherwise.
    /// </summary>
    public void SetMasterClient(bool pIsMaster)
    {
        hubButtonsRoot.SetActive(pIsMaster);
    }
}
