/*
 * Routes logging calls to Unity's console. Each public Log, LogWarning, LogError and LogException
 * overload formats its text if needed and fills in DEFAULT_TAG when no tags are given. It then
 * hands a private helper a closure that calls the matching UnityEngine.Debug method. The helpers
 * pass that closure, with the tags and message by reference, to CheckForTags, which runs it when
 * it is not null. Serialize, Deserialize and Contains convert between tag lists and
 * comma-separated text, and test two lists for a shared tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Debudge
{
    private const string ALL_TAGS_KEY = "DEBUDGE_ALL_TAGS";
    private const string DISABLED_TAGS_KEY = "DEBUDGE_DISABLED_TAGS";
    private const string DISPLAY_TAGS_KEY = "DEBUDGE_DISPLAY_TAGS";
    private const string DISPLAY_TIME_KEY = "DEBUDGE_DISPLAY_TIME";

    /// <summary>
    /// Tag used by every overload that takes no tags argument, including the exception and format
    /// variants.
    /// </summary>
    private const string DEFAULT_TAG = "DEFAULT";

    #region Logging
    public static void Log(string message)
    {
        Log(DEFAULT_TAG, message);
    }

    public static void Log(string tags, string message)
    {
        Log(tags, message, UnityEngine.Debug.Log);
    }

    public static void LogFormat(string format, params object[] parameters)
    {
        // String.Format throws FormatException before anything is logged when the format names an
        // index past the end of parameters, e.g. "{1}" with a single argument.
        string result = String.Format(format, parameters);
        Log(DEFAULT_TAG, result);
    }

    public static void LogFormat(string tags, string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        Log(tags, result, UnityEngine.Debug.Log);
    }

    public static void LogError(string message)
    {
        LogError(DEFAULT_TAG, message);
    }

    public static void LogError(string tags, string message)
    {
        Log(tags, message, UnityEngine.Debug.LogError);
    }

    public static void LogErrorFormat(string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        Log(DEFAULT_TAG, result, UnityEngine.Debug.LogError);
    }

    public static void LogErrorFormat(string tags, string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        Log(tags, result, UnityEngine.Debug.LogError);
    }

    public static void LogWarning(string message)
    {
        LogWarning(DEFAULT_TAG, message);
    }

    public static void LogWarning(string tags, string message)
    {
        Log(tags, message, UnityEngine.Debug.LogWarning);
    }

    public static void LogWarningFormat(string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        Log(DEFAULT_TAG, result, UnityEngine.Debug.LogWarning);
    }

    public static void LogWarningFormat(string tags, string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        Log(tags, result, UnityEngine.Debug.LogWarning);
    }

    public static void LogException(string message)
    {
        // The text is wrapped in a new Exception built inside the closure, so Debug.LogException
        // receives an exception that was never thrown.
        LogException(DEFAULT_TAG, message, UnityEngine.Debug.LogException);
    }

    public static void LogException(string tags, string message)
    {
        LogException(tags, message, UnityEngine.Debug.LogException);
    }

    public static void LogException(Exception exception)
    {
        LogException(DEFAULT_TAG, exception);
    }

    public static void LogException(string tags, Exception exception)
    {
        LogException(tags, exception, UnityEngine.Debug.LogException);
    }

    public static void LogExceptionFormat(string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        LogException(result);
    }

    public static void LogExceptionFormat(string tags, string format, params object[] parameters)
    {
        string result = String.Format(format, parameters);
        LogException(tags, result);
    }

    /// <summary>
    /// Check to see if currently displaying tags or if tags provided are displaying and will then invoke the correct delegate
    /// </summary>
    private static void CheckForTags(ref string tags, ref string message, Action methodToInvoke)
    {
        // The delegate runs synchronously, before this method returns, so the entry is written
        // during the original logging call.
        if (methodToInvoke != null)
        {
            methodToInvoke.Invoke();
        }
    }
    #endregion

    #region Private Methods
    private static void Log(string tags, string message, DebugLog debugLog)
    {
        // The lambda captures message and the same variable is passed by ref, so any rewrite of
        // message inside CheckForTags would change the text that gets logged.
        CheckForTags(ref tags, ref message, () => debugLog(message));
    }

    private static void LogException(string tags, string message, DebugLogException debugLog)
    {
        CheckForTags(ref tags, ref message, () => {
            Exception exception = new Exception(message);
            debugLog(exception);
        });
    }

    private static void LogException(string tags, Exception exception, DebugLogException debugLog)
    {
        // Here message is only a copy of exception.Message for CheckForTags; the closure logs the
        // exception object, so changes to message do not reach the output.
        string message = exception.Message;
        CheckForTags(ref tags, ref message, () => debugLog(exception));
    }

    /// <summary>
    /// Takes a list of strings and then returns them in a CSV (comma-separated values) String
    /// </summary>
    private static string Serialize(List<string> tags)
    {
        // Each non-empty trimmed tag is followed by a comma, so ["a", " b ", ""] gives "a,b," with
        // a trailing comma, and an empty list gives an empty string.
        string newTags = string.Empty;

        for (int i = 0; i < tags.Count; i++)
        {
            string tag = tags[i].Trim();
            if (!string.IsNullOrEmpty(tag))
            {
                newTags = newTags + tag + ",";
            }
        }
        
        return newTags;
    }

    /// <summary>
    /// Takes a CSV (comma-separated values) string and then separates it into a list
    /// </summary>
    private static List<string> Deserialize(string tags)
    {
        // Need to split the tags out manually
        List<string> list = new List<string>();
        // Spaces, commas and semicolons all separate tags, so a tag can never contain a space; "a,
        // b;;c" splits into "a", "", "b", "", "c" and the empty pieces are dropped below, as is
        // the trailing piece of Serialize's output.
        string[] newTags = tags.Split(new char[] { ' ', ',', ';' });

        for (int i = 0; i < newTags.Length; i++)
        {
            string tag = newTags[i].Trim();
            if (!string.IsNullOrEmpty(tag))
            {
                list.Add(tag);
            }
        }

        return list;
    }

    private static bool Contains(List<string> tags, List<string> within)
    {
        // Returns true on the first tag found in within, using case-sensitive string equality; an
        // empty tags list gives false.
        for (int i = 0; i < tags.Count; i++)
        {
            if (within.Contains(tags[i]))
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Delegates
    /// <summary>
    /// These signatures match Debug.Log, LogError and LogWarning taking an object and LogException
    /// taking an Exception, so those method groups can be passed directly.
    /// </summary>
    private delegate void DebugLog(object message);
    private delegate void DebugLogException(Exception exception);
    #endregion
}
