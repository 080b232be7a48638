/*
 * Collects pool sizes by name in a static dictionary and writes them to a timestamped text file
 * under the persistent data path. AddLog stores or overwrites an entry. Output formats the time,
 * the device name and one tab-indented line per pool; it leaves the entries in place, and Clear
 * empties them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace TelraTia.BBDrift.Common
{
  public static class ObjectPoolLog
  {
    internal static class LogFormats
    {
      public static string TIME_STAMP = "Time: {0}";
      public static string DEVICE_ENTRY = "Device Name: {0}";
      public static string POOL_ENTRY = "{0}: {1}";
      public static string NEWLINE = "\n";
      public static string NEWLINE_TAB = "\n\t";
      public static string FILE_PATH = "{0}/Logs/";
      public static string FILE_NAME = "PoolInfo - {0}.txt";
    }

    private static Dictionary<string, int> m_Logs = new Dictionary<string, int>();

    public static void AddLog(string poolName, int poolSize)
    {
      // Assigns through the indexer, so a repeated pool name keeps only its last size.
      m_Logs[poolName] = poolSize;
    }

    public static void Output()
    {
      string logText = string.Empty;
      string logTimestamp = string.Format(LogFormats.TIME_STAMP, DateTime.Now.ToString("F"));
      logText += LogFormats.NEWLINE + logTimestamp;
      string logDeviceName = string.Format(LogFormats.DEVICE_ENTRY, SystemInfo.deviceName);
      logText += LogFormats.NEWLINE + logDeviceName;
      foreach (string key in m_Logs.Keys)
      {
        string log = string.Format(LogFormats.POOL_ENTRY, key, m_Logs[key]);
        logText += LogFormats.NEWLINE_TAB + log;
      }

      string filePath = string.Format(LogFormats.FILE_PATH, Application.persistentDataPath);
      if (!Directory.Exists(filePath))
      {
        Directory.CreateDirectory(filePath);
      }

      // The time uses hyphens rather than colons so that it can appear in a file name; two Output
      // calls within the same second target the same file, and WriteAllText replaces it.
      string fileName = string.Format(LogFormats.FILE_NAME, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
      filePath += fileName;

      File.WriteAllText(filePath, logText);
    }

    public static void Clear()
    {
      m_Logs.Clear();
    }

  }
}
