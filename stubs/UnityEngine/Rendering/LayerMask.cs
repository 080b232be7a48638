// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask; layer names come from a fixed table of Unity's
// built-in layers and the layers the game names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Index = layer number; null = unnamed layer. 0-5 are Unity's built-in layers, 8 on the game's own.
        private static readonly string[] LAYER_NAMES =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Player", "EnemyProjectile", "Destructible", "IndestructibleWall", "IndestructibleNonWall", "Pickup", "Distance", "Camera",
            "GUI", "StatDisplay", "CharacterCapture"
        };

        [SerializeField] private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>The layer number of a name, or -1 if no layer has it.</summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(LAYER_NAMES, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
