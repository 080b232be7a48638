using System.Collections.Generic;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Helpers of the missions: layered icons built from an atlas, and the mission hook of a watched rewarded ad.
    /// </summary>
    public static class MissionsUtilities
    {
        public const string WATCHED_AD_MISSION_KEY = "WatchedAdEvent";

        /// <summary>
        /// The depth between two layers of an icon: each layer is drawn in front of the one before.
        /// </summary>
        private const float LAYER_DEPTH = 0.01f;

        /// <summary>
        /// Builds an icon under the parent: one sprite of the atlas a layer, the first at the back. A material or a
        /// color, when given, is applied to every layer.
        /// </summary>
        public static void BuildIcon(string[] layers, Transform parent, AlriLixAtlasData atlas, Material material = null, Color? color = null)
        {
            for (int i = 0; i < layers.Length; i++)
            {
                GameObject layerObject = new GameObject(layers[i]);
                layerObject.transform.SetParent(parent, false);
                layerObject.transform.localPosition = new Vector3(0f, 0f, -i * LAYER_DEPTH);

                AlriLix sprite = layerObject.AddComponent<AlriLix>();
                sprite.SwitchCollectionAndSprite(atlas, layers[i]);

                if (material != null)
                {
                    sprite.MeshRenderer.sharedMaterial = material;
                }

                if (color.HasValue)
                {
                    sprite.color = color.Value;
                }
            }
        }

        /// <summary>
        /// A rewarded ad was watched to its end: the loops without an ad start again, and the missions hear of it.
        /// </summary>
        public static void WatchedRewardedAd()
        {
            Singleton<GameStatistics>.Instance.LoopsSinceAds = 0;

            Dictionary<string, object> missionEventValues = new Dictionary<string, object>();
            missionEventValues.Add("MISSION_KEY", WATCHED_AD_MISSION_KEY);
            missionEventValues.Add("ADDED_VALUE_KEY", 1);

            GameEventDispatcher.DispatchEvent(new MissionEvent(missionEventValues));
        }
    }
}
