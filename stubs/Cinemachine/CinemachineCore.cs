// Stand-in for Cinemachine's core types (Cinemachine package): pipeline stages, the camera state, the lens and [SaveDuringPlay].
using System;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public enum Stage
        {
            Body = 0,
            Aim = 1,
            Noise = 2,
            Finalize = 3
        }

        private CinemachineCore()
        {
        }
    }

    public struct CameraState
    {
        public Vector3 PositionCorrection { get; set; }
        public Quaternion OrientationCorrection { get; set; }
    }

    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SaveDuringPlayAttribute : Attribute
    {
    }
}
