/*
 * Feeds a two-axis input action into the free-look camera's axes. OnMoveCamera is the callback
 * bound to that action.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CinemachineFreeLook))]
public class FreeLookAddOn : MonoBehaviour
{
    private CinemachineFreeLook _freeLookComponent;
    private PlayerInput _playerInput;

    private void Awake()
    {
        _playerInput = GetComponent<PlayerInput>();
    }

    // Start is called before the first frame update
    void Start()
    {
        _freeLookComponent = GetComponent<CinemachineFreeLook>();
    }

    public void OnMoveCamera(InputAction.CallbackContext context)
    {
        // Normalizing turns any nonzero input into full strength in its direction, so (0.2, 0)
        // becomes (1, 0). Zero input stays zero.
        Vector2 vMove = context.ReadValue<Vector2>().normalized;
        _freeLookComponent.m_XAxis.m_InputAxisValue = vMove.x;
        _freeLookComponent.m_YAxis.m_InputAxisValue = vMove.y;
    }
}
