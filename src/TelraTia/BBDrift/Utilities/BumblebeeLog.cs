using System;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Utilities;

namespace TelraTia.BBDrift.Utilities
{
    /// <summary>
    /// Tag-filtered logging. A message is emitted only if every tag it carries is listed in
    /// TAG_LOOKUP with true. Unlisted tags suppress it.
    /// </summary>
    public static class BumblebeeLog
    {
        private delegate void DebugLog(string tags, string message);
        private delegate void DebugLogException(Exception exception);

        /// <summary>
        /// Key - A tag used to filter logs
        /// Value - Controls whether the tag is visible or not
        /// </summary>
        private static readonly Dictionary<string, bool> TAG_LOOKUP;

        private const string DEFAULT_TAG = "DEFAULT";

        #region Static Constructor
        /// <summary>
        /// This creates a dictionary of tags. In order to enable logs with a particular tag, set its corresponding value to true
        /// </summary>
        static BumblebeeLog()
        {
            // Every listed tag starts as false, so these tags, including DEFAULT, stay silent
            // until their value is set to true here.
            TAG_LOOKUP = new Dictionary<string, bool>()
            {
                { DEFAULT_TAG, false },
                { "LoadingManager", false },
                { "ReferenceCounterAtlas", false },
                { "SEEDED_RANDOM", false }
            };
        }
        #endregion //Static Constructor

        #region Logging
        #region Log
        /// <summary>
        /// Log a message using the default tag
        /// </summary>
        /// <param name="message">The message to log</param>
        public static void Log(string message)
        {
            Log(DEFAULT_TAG, message);
        }
        /// <param name="tags">A list of tags to attach to this log</param>
        /// <param name="message">The message to log</param>
        public static void Log(string tags, string message)
        {
            Log(tags, message, Debudge.Log);
        }

        public static void LogFormat(string format, params object[] parameters)
        {
            // The message is formatted before filtering. The cost is paid, and a malformed format
            // throws, even when the tag is suppressed.
            string message = string.Format(format, parameters);
            Log(DEFAULT_TAG, message);
        }
        public static void LogFormat(string tags, string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            Log(tags, message, Debudge.Log);
        }
        #endregion Log

        #region LogError
        /// <summary>
        /// Log an error using the default tag
        /// </summary>
        /// <param name="message">The error message to log</param>
        public static void LogError(string message)
        {
            LogError(DEFAULT_TAG, message);
        }
        /// <summary>
        /// Log an error message
        /// </summary>
        /// <param name="tags">A list of tags to attach to this log</param>
        /// <param name="message">The error message to log</param>
        public static void LogError(string tags, string message)
        {
            Log(tags, message, Debudge.LogError);
        }
        
        public static void LogErrorFormat(string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            Log(DEFAULT_TAG, message, Debudge.LogError);
        }
        public static void LogErrorFormat(string tags, string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            Log(tags, message, Debudge.LogError);
        }
        #endregion LogError

        #region LogWarning
        /// <summary>
        /// Log a warning using the default tag
        /// </summary>
        /// <param name="message">The warning message to log</param>
        public static void LogWarning(string message)
        {
            LogWarning(DEFAULT_TAG, message);
        }
        /// <summary>
        /// Log a warning message
        /// </summary>
        /// <param name="tags">A list of tags to attach to this log</param>
        /// <param name="message">The warning message to log</param>
        public static void LogWarning(string tags, string message)
        {
            Log(tags, message, Debudge.LogWarning);
        }
        
        public static void LogWarningFormat(string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            Log(DEFAULT_TAG, message, Debudge.LogWarning);
        }
        public static void LogWarningFormat(string tags, string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            Log(tags, message, Debudge.LogWarning);
        }
        #endregion LogWarning

        #region LogException
        /// <summary>
        /// Log an exception using the default tag
        /// </summary>
        /// <param name="message">The exception to log</param>
        public static void LogException(string message)
        {
            // Exception overloads log through Debug.LogException rather than Debudge.
            LogException(DEFAULT_TAG, message, Debug.LogException);
        }
        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="tags">A list of tags to attach to this log</param>
        /// <param name="message">The exception to log</param>
        public static void LogException(string tags, string message)
        {
            LogException(tags, message, Debug.LogException);
        }
        /// <summary>
        /// Log an exception using the default tag
        /// </summary>
        /// <param name="exception">The exception to log</param>
        public static void LogException(Exception exception)
        {
            LogException(DEFAULT_TAG, exception);
        }
        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="tags">A list of tags to attach to this log</param>
        /// <param name="exception">The exception to log</param>
        public static void LogException(string tags, Exception exception)
        {
            LogException(tags, exception, Debug.LogException);
        }

        public static void LogExceptionFormat(string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            LogException(message);
        }
        public static void LogExceptionFormat(string tags, string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);

            LogException(tags, message);
        }
        #endregion LogException
        #endregion Logging

        #region Private Methods
        private static void Log(string tags, string message, DebugLog debugLog)
        {
            CheckForTags(ref tags, ref message, new Action(() => 
            {
                debugLog(tags, message);
            }));
        }
        private static void LogException(string tags, string message, DebugLogException debugLog)
        {
            CheckForTags(ref tags, ref message, new Action(() => 
            {
                // The message is wrapped in a new, unthrown Exception.
                Exception exception = new Exception(message);
                debugLog(exception);
            }));
        }
        private static void LogException(string tags, Exception exception, DebugLogException debugLog)
        {
            // The message is read only to fit CheckForTags; the original exception is logged as
            // passed.
            string message = exception.Message;
            CheckForTags(ref tags, ref message, new Action(() => 
            {
                debugLog(exception);
            }));
        }
        private static void CheckForTags(ref string tags, ref string message,Action methodToInvoke)
        {
            // A tag must map to this value, true, to be shown.
            bool visibleSetting = true;
            List<string> deserializedTags = Deserialize(tags);
            bool tagsFound = true;

            for (int i = 0; i < deserializedTags.Count; i++)
            {
                // Tags combine with AND. "LoadingManager,Foo" is suppressed because Foo is not
                // listed. An all-separator tag string yields no tags, the loop never runs, and the
                // message is shown.
                tagsFound &= TAG_LOOKUP.ContainsKey(deserializedTags[i]) &&
                    TAG_LOOKUP[deserializedTags[i]] == visibleSetting;

                if (tagsFound == false)
                    break;
            }

            if(tagsFound && methodToInvoke != null)
                methodToInvoke();
        }
        /// <summary>
        /// Produces a trailing comma, so "A" and "B" give "A,B,". Deserialize drops the empty last
        /// piece, so the round trip holds. Blank tags are skipped.
        /// </summary>
        private static string Serialize(List<string> tags)
        {
            string serialized = string.Empty;

            for (int i = 0; i < tags.Count; i++)
            {
                string curTag = tags[i].Trim();
                if (!string.IsNullOrEmpty(curTag))
                {
                    serialized += curTag + ",";
                }
            }

            return serialized;
        }
        private static List<string> Deserialize(string tags)
        {
            List<string> deserialized = new List<string>();
            // Space, comma and semicolon all separate tags, so "A, B;C" gives A, B and C, and
            // empty pieces are dropped. tags must not be null, or Split throws.
            string[] split = tags.Split(' ', ',',';');
            for (int i = 0; i < split.Length; i++)
            {
                string curTag = split[i].Trim();
                if (string.IsNullOrEmpty(curTag) == false)
                    deserialized.Add(curTag);
            }

            return deserialized;
        }
        #endregion //Private Methods

    }
}
