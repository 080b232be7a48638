using UnityEngine;
using Cinemachine;

namespace TelraTia.BBDrift.GameScene.Cameras
{
    /// <summary>
    /// Custom procedural shake extension that applies the offsets of a CameraShakeController
    /// to the virtual camera.
    /// </summary>
    [ExecuteInEditMode]
    [SaveDuringPlay]
    [AddComponentMenu("")] // Hide in menu
    public class CameraShakeExtension : CinemachineExtension
    {
        private CameraShakeController m_Controller;
        private float                 m_InitialOrthographicSize;

        private void Start()
        {
            // Assumes the virtual camera is a CinemachineVirtualCamera. The size is captured once,
            // so offsets scale with the starting zoom, not the current one.
            m_InitialOrthographicSize = ((CinemachineVirtualCamera)VirtualCamera).m_Lens.OrthographicSize;
        }

        /// <summary>
        /// Callback to preform the position and orientation shakes
        /// </summary>
        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam,
            CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            // Applied once, after the Aim stage. Without a controller assigned, nothing is added.
            if (stage == CinemachineCore.Stage.Aim && m_Controller != null)
            {
                // Offsets are in units of ortho size. Example: size 10 and offset (0.1, 0) move
                // the camera 1 unit.
                state.PositionCorrection    += (Vector3)(m_InitialOrthographicSize * m_Controller.ShakeOffset);
                state.OrientationCorrection *= m_Controller.OrientationOffset;
            }
        }

        public void AssignController(CameraShakeController controller)
        {
            m_Controller = controller;
        }
    }
}
