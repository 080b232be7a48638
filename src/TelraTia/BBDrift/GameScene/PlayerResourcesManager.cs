/*
 * Keeps the serialized character data list and looks up an entry by car value, logging an error
 * and falling back to the first entry when none matches.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Character;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PlayerResourcesManager : MonoBehaviour
    {
        [SerializeField] private List<CharacterData> m_CharacterResources;
        public List<CharacterData> CharacterResource
        {
            get
            {
                return m_CharacterResources;
            }
        }

        public CharacterData GetCharacterData(CarUtilities.eCars character)
        {
            // Find returns the earliest match, so duplicate entries resolve to the first one in
            // the list.
            CharacterData characterData = m_CharacterResources.Find(x => x.Character == character);
            if (characterData == null)
            {
                Debudge.LogError("Could not find character in PlayerResourcesManager : " + character);
                characterData = m_CharacterResources[0];
            }

            return characterData;
        }
    }
}
