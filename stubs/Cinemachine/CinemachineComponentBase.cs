// Stand-in for Cinemachine's pipeline components and extensions (Cinemachine package): settings kept, no pipeline runs.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        /// <summary>The virtual camera on this object, or on its parent (the pipeline lives on a child in Cinemachine).</summary>
        public CinemachineVirtualCameraBase VirtualCamera
        {
            get
            {
                var vcam = GetComponent<CinemachineVirtualCameraBase>();
                if (vcam == null && transform.parent != null) vcam = transform.parent.GetComponent<CinemachineVirtualCameraBase>();
                return vcam;
            }
        }
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_ScreenY = 0.5f;

        public Vector3 PreviousCameraPosition { get; set; }
        public Vector3 TrackedPoint { get; set; }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();

        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
