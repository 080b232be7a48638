// Stand-in for Cinemachine's virtual cameras (Cinemachine package): priority, lens and pipeline components kept; no camera is driven.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int m_Priority = 10;

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>Runs the camera's pipeline in Unity; here no pipeline runs and no camera is moved.</summary>
        public void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };

        /// <summary>The pipeline component of that type, on this object or on a direct child (Cinemachine's hidden "cm" child).</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                found = child.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlenderSettings m_CustomBlends;
        public Transform m_WorldUpOverride;
    }

    public class CinemachineBlenderSettings : ScriptableObject
    {
    }
}
