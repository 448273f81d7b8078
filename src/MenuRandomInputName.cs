/*
 * Empty component whose Start does nothing, so attaching it changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuRandomInputName : MonoBehaviour
{
    void Start()
    {
    }
}
