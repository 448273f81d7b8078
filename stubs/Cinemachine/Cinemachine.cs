// Stand-in for Cinemachine's virtual cameras: they keep their targets, axes, lens and follow offset;
// a warped target moves the rig by the same delta. Nothing is rendered.
using UnityEngine;

namespace Cinemachine
{
    public struct AxisState
    {
        public float Value;
        public float m_InputAxisValue;
        public bool m_InvertInput;
    }

    public struct LensSettings
    {
        public float FieldOfView;
        public Vector2 LensShift;
    }

    public class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform m_Follow;
        public Transform m_LookAt;

        public virtual void OnTargetObjectWarped(Transform pTarget, Vector3 pPositionDelta)
        {
            if (pTarget != null && (pTarget == m_Follow || pTarget == m_LookAt)) transform.position += pPositionDelta;
        }
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public AxisState m_XAxis;
        public AxisState m_YAxis;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };

        /// <summary>The pipeline component of that type, kept here on the camera's own object.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
    }

    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 3f, -10f);
    }
}
