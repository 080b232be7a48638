/*
 * Holds a named list, built either from a name and list or from a table with Entries and Name
 * keys.
 */
namespace TelraTia.Configurations.JSON
{
    using System.Collections;

    public class TitledList
    {
        #region Keys

        private static class Keys
        {
            public const string ENTRIES = "Entries";
            public const string NAME = "Name";
        }

        #endregion

        /// <summary>
        /// Null arguments become an empty list and an empty name, so both properties start out
        /// non-null.
        /// </summary>
        public TitledList(string name, ArrayList entries)
        {
            m_Entries = entries ?? new ArrayList();
            m_Name = name ?? string.Empty;
        }

        /// <summary>
        /// Unlike the other constructor, this one leaves Entries null when the Entries value is
        /// missing or not an ArrayList, and Name falls back to empty. A null hashtable throws
        /// NullReferenceException.
        /// </summary>
        public TitledList(Hashtable hashtable)
        {
            m_Entries = hashtable[Keys.ENTRIES] as ArrayList;
            m_Name = hashtable[Keys.NAME] as string ?? string.Empty;
        }

        public ArrayList Entries
        {
            get
            {
                return m_Entries;
            }
            set
            {
                m_Entries = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        private ArrayList m_Entries;
        private string m_Name;
    }
}
