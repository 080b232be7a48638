using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Wrapper for the UnityEngine.Debug class.
/// </summary>
public class BudgeLogger
{
    static bool m_IsDebugEnabled = true;
    static List<string> m_CallerTypes = new List<string>();
    static List<string> m_CallerTypesWhilelist = new List<string>();
    static bool m_IsWhitelistEnabled = false;

    /// <summary>
    /// Enable or disable the Wrapper.
    /// </summary>
    /// <param name="isEnabled"></param>
    public static void Enable(bool isEnabled)
    {
#if !UNITY_EDITOR
        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer 
            || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            if(!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }
        }
#endif

        if (isEnabled)
        {
            m_IsDebugEnabled = true;
            BudgeLogger.Log("BudgeLogger is enabled");
        }
        else
        {
            m_IsDebugEnabled = false;
            // Clearing the list of caller types is maybe unnecessary.
            m_CallerTypes.Clear();
        }
    }

    /// <summary>
    /// <para>Log only the caller types that have been added to the whitelist.<para/>
    /// <para>Typically we would add caller types like: "Enemy" or "Weapon" etc.<para/>
    /// <para>Strings should match the entire namespace.<para/>
    /// </summary>
    /// <param name="callerType"></param>
    public static void AddToWhitelist(string callerType)
    {
        if (!m_CallerTypesWhilelist.Contains(callerType))
        {
            m_CallerTypesWhilelist.Add(callerType);
        }

        if (m_CallerTypesWhilelist.Count > 0)
        {
            m_IsWhitelistEnabled = true;
        }
        else
        {
            m_IsWhitelistEnabled = false;
        }
    }

    /// <summary>
    /// <para>Log only the caller types that have been added to the whitelist.<para/>
    /// <para>Typically we would add caller types like: "Enemy" or "Weapon" etc.<para/>
    /// <para>Strings should match the entire namespace.<para/>
    /// </summary>
    /// <param name="callerTypes"></param>
    public static void AddToWhitelist(string[] callerTypes)
    {
        for (int i = 0; i < callerTypes.Length; i++)
        {
            AddToWhitelist(callerTypes[i]);
        }
    }

    /// <summary>
    /// Totally clears the list of whitelisted types and so we will log all caller types until more types are added to the whitelist.
    /// </summary>
    public static void ClearWhitelist()
    {
        m_CallerTypesWhilelist.Clear();
        m_IsWhitelistEnabled = false;
    }

    /// <summary>
    /// <para>Use this method to log a simple string.<para/>
    /// <para>Will be logged only if the wrapper is enabled.<para/>
    /// </summary>
    /// <param name="text"></param>
    public static void Log(string text)
    {
#if !UNITY_EDITOR
        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer 
            || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            if(!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }
        }
#endif

        if (m_IsDebugEnabled)
        {
            AddCaller();

            string callerType = GetCallerType();
            string methodName = GetMethodName();

            // Debug on, whitelist on
            if (m_IsWhitelistEnabled && IsInWhitelist(callerType))
            {
                UnityEngine.Debug.Log("--- I/ " + callerType + "." + methodName + " || " + text);
            }
            // Debug on, whitelist off
            else if(!m_IsWhitelistEnabled)
            {
                UnityEngine.Debug.Log("--- I/ " + callerType + "." + methodName + " || " + text);
            }
        }
    }

    /// <summary>
    /// Same as BudgeLogger.Log() except uses UnityEngine.Debug.LogWarning().
    /// </summary>
    /// <param name="text"></param>
    public static void LogWarning(string text)
    {
#if !UNITY_EDITOR
        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer 
            || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            if(!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }
        }
#endif

        if (m_IsDebugEnabled)
        {
            AddCaller();

            string callerType = GetCallerType();
            string methodName = GetMethodName();

            // Debug on, whitelist on
            if (m_IsWhitelistEnabled && IsInWhitelist(callerType))
            {
                UnityEngine.Debug.LogWarning("--- W/ " + callerType + "." + methodName + " || " + text);
            }
            // Debug on, whitelist off
            else if(!m_IsWhitelistEnabled)
            {
                UnityEngine.Debug.LogWarning("--- W/ " + callerType + "." + methodName + " || " + text);
            }
        }
    }

    /// <summary>
    /// Same as BudgeLogger.Log() except uses UnityEngine.Debug.LogWarning(). Will not throw exceptions or stop the game in Play Mode.
    /// </summary>
    /// <param name="text"></param>
    public static void LogError(string text)
    {
#if !UNITY_EDITOR
        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer 
            || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            if(!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }
        }
#endif

        if (m_IsDebugEnabled)
        {
            AddCaller();

            string callerType = GetCallerType();
            string methodName = GetMethodName();

            // Debug on, whitelist on
            if (m_IsWhitelistEnabled && IsInWhitelist(callerType))
            {
                UnityEngine.Debug.LogWarning("--- E/ " + callerType + "." + methodName + " || " + text);
            }
            // Debug on, whitelist off
            else if(!m_IsWhitelistEnabled)
            {
                UnityEngine.Debug.LogWarning("--- E/ " + callerType + "." + methodName + " || " + text);
            }
        }
    }

    /// <summary>
    /// Get the caller type. i.e. The class type where BudgeLogger is being called from.
    /// </summary>
    /// <returns></returns>
    public static string GetCallerType()
    {
        StackTrace st = new StackTrace(1);
        StackFrame sf = st.GetFrame(1);
        return sf.GetMethod().DeclaringType.FullName;
    }

    static void AddCaller()
    {
        if (m_IsDebugEnabled)
        {
            // The caller of the Log method, two frames above this one.
            string callerName = new StackTrace(2).GetFrame(0).GetMethod().DeclaringType.FullName;
            // We could use .Contains() here but need to ensure that the type is exactly the same, rather than a substring or superstring
            if (m_CallerTypes.Exists(caller => caller == callerName) == false)
            {
                // This caller has not been added yet, so lets add it and log this type
                m_CallerTypes.Add(callerName);
            }
        }
    }

    /// <summary>
    /// Get the method in which BudgeLogger was called. Same as using __FUNCTION__
    /// </summary>
    /// <returns></returns>
    static string GetMethodName()
    {
        StackTrace st = new StackTrace(1);
        StackFrame sf = st.GetFrame(1);
        return sf.GetMethod().Name + "()";
    }

    static bool IsInWhitelist(string callerType)
    {
        bool isInList = false;
        if (m_IsWhitelistEnabled && m_CallerTypesWhilelist.Contains(callerType))
        {
            isInList = true;
        }
        return isInList;
    }
}
