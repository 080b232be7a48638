using System;
using UnityEngine;

namespace LOD
{
    /// <summary>
    /// Serves the following purposes: 
    /// - manages the device's performance value
    /// - Tells us if the device is low tier
    /// - Saves or loads previous performance save
    /// - Manages display calculations
    /// </summary>
    public class LODManager : SingletonComponent<LODManager>
    {
        #region CONSTS ================================================================================================
        private const int LOD_MINIMUM_TIER = 0;
        /// <summary>
        /// Scores below 9000 are LOW, below 20000 MEDIUM, and anything else HIGH. For example,
        /// 15000 is MEDIUM.
        /// </summary>
        private const int MIN_TIER_VALUE = 9000;
        private const int MED_TIER_VALUE = 20000;

        private const float DEBUG_WIDTH = 1280f;
        private const float DEBUG_HEIGHT = 768f;
        #endregion

        #region ENUMS =================================================================================================
        public enum eLODLevels
        {
            LOW = 0,
            MEDIUM = 1,
            HIGH = 2,
            NONE = 3
        }
        #endregion

        #region STATIC PROPERTIES =====================================================================================
        /// <summary>
        /// NONE means no tier has been determined. It is also the value loaded when nothing has
        /// been saved.
        /// </summary>
        private static eLODLevels m_CurrentPerformanceTier = eLODLevels.NONE;
        public static eLODLevels CurrentTier => m_CurrentPerformanceTier;

        private static int m_PerformanceScore;
        public static int PerformanceScore
        {
            get => m_PerformanceScore;
            // Assigning goes through the instance, so setting the score also works out the tier
            // and fires OnScoreDetermined.
            set => SingletonComponent<LODManager>.Instance.SetDevicePerformace(value);
        }

        private static bool m_DisplayPerformanceScore = true;
        public static bool DisplayPerformanceScore
        {
            get => m_DisplayPerformanceScore;
            set => m_DisplayPerformanceScore = value;
        }
        #endregion

        #region PROPERTIES ============================================================================================
        private Action m_OnScoreDetermined;
        public Action OnScoreDetermined
        {
            get => m_OnScoreDetermined;
            set => m_OnScoreDetermined = value;
        }

        //For debugging purpose, we use a deltaTime so the Update is independant from the PerformanceManager
        float deltaTime = 0.0f;
        #endregion

        #region METHODS ===============================================================================================
        /*
         * Keeps track of our device's deltaTime to calculate the fps
         */
        public void Update()
        {
            //Update our deltaTime
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        }
        #endregion
        
        #region METHODS - PUBLIC ======================================================================================
        /// <summary>
        /// Show the FPS (anchored by default on the upper left corner of the screen)
        /// Add a checker that determines if the Debug button has been clicked (controls the visibility of the FPS)
        /// </summary>
        public void ShowFPS()
        {
            // GUI.Label only draws when this is called from OnGUI.
            if (DisplayDebugButtons.DisplayDebugButton)
            {
                int w = Screen.width;
                int h = Screen.height;

                GUIStyle style = new GUIStyle();

                // Height and font size are 2% of the screen height, using integer division. A
                // 768-pixel-high screen gives 15.
                Rect rect = new Rect(0, 0, w, h * 2 / 100);

                style.alignment = TextAnchor.UpperLeft;
                style.fontSize = h * 2 / 100;
                style.normal.textColor = Color.white;

                //We convert the deltaTime to MS instead of seconds
                float msec = deltaTime * 1000.0f;

                //The fps is calculated by 1/deltaTime
                float fps = 1.0f / deltaTime;

                // Both figures come from the smoothed deltaTime, which moves 10% toward each
                // frame's time, so they lag behind sudden changes. Before the first Update,
                // deltaTime is 0 and fps reads as infinite.
                string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);

                GUI.Label(rect, text, style);
            }
        }

        /// <summary>
        /// Checks if our device's tier is LOW, returns the result
        /// </summary>
        /// <returns></returns>
        public bool IsLowTierDevice()
        {
            bool isLowTier = m_CurrentPerformanceTier == eLODLevels.LOW;

            isLowTier = true; //Override for now, turn low levels

            return isLowTier;
        }
        #endregion
        
        #region METHODS - PRIVATE =====================================================================================
        /// <summary>
        /// Override Initialize(). Used to initialize component required for LODManager 
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            m_CurrentPerformanceTier = LoadPrevPerformance();
            // The score is displayed only when no tier was saved by an earlier run.
            m_DisplayPerformanceScore = m_CurrentPerformanceTier == eLODLevels.NONE;
        }

        /// <summary>
        /// Sets our device'd performance value and triggers a call back
        /// </summary>
        /// <param name="score"></param>
        private void SetDevicePerformace(int score)
        {
            m_PerformanceScore = score;

            //Save our tier
            if (m_CurrentPerformanceTier == eLODLevels.NONE)
            {
                // The tier is worked out and saved only once. A saved tier is kept even if a later
                // score would fall in another tier.
                CalculateLODGroup();
            }

            // Fires on every score assignment, including when the tier was already known.
            m_OnScoreDetermined.Invoke();
        }

        /// <summary>
        /// Determines our device's performance tier and saves it
        /// </summary>
        private void CalculateLODGroup()
        {
            if (m_PerformanceScore < MIN_TIER_VALUE)
            {
                m_CurrentPerformanceTier = eLODLevels.LOW;
            }
            else if (m_PerformanceScore < MED_TIER_VALUE)
            {
                m_CurrentPerformanceTier = eLODLevels.MEDIUM;
            }
            else
            {
                m_CurrentPerformanceTier = eLODLevels.HIGH;
            }

            SavePrevPerformance();
        }

        /// <summary>
        /// Save our tier to our SaveManager
        /// </summary>
        private void SavePrevPerformance()
        {
            // The tier is stored as its int value under the same key that LoadPrevPerformance
            // reads.
            SaveManager.Instance.Save("CURRENT_PERFORMANCE", (int)m_CurrentPerformanceTier);
        }

        /// <summary>
        /// Loads the last performance tier for the device from SaveManager
        /// </summary>
        /// <returns></returns>
        private eLODLevels LoadPrevPerformance()
        {
            return (eLODLevels)SaveManager.Instance.Load("CURRENT_PERFORMANCE", (int)eLODLevels.NONE);
        }
        #endregion
    }
}
