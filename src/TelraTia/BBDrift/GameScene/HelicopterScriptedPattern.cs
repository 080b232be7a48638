/*
 * Asset data holding only a list of flying boss patterns, with none of the plane or linked-entity
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    [CreateAssetMenu(fileName = "HelicopterScriptedPattern", menuName = "ScriptableObjects/TBBDrift/HelicopterScriptedPattern", order = 0)]
    public class HelicopterScriptedPattern : ScriptableObject
    {
        public List<FlyingBossEntity.sPattern> m_Patterns = new List<FlyingBossEntity.sPattern>();
    }
}
