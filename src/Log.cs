/*
 * Writes timestamped debug, warning and error messages to the Unity console and to a per-device
 * text file in the Log folder under the persistent data path. Init must run first: it creates the
 * folder, deletes any earlier file for this device, creates an empty one and sets the path that
 * every later write appends to.
 */
using System;
using System.IO;
using UnityEngine;
internal static class Log
{
    public static bool enable = true;
    private static FileStream fs;
    private static StreamWriter sw;
    private static String fileName = String.Empty;
    private static String filePath = String.Empty;
    public static void Init()
    {
        if (!Directory.Exists(Application.persistentDataPath + "/Log")){
            Directory.CreateDirectory(Application.persistentDataPath + "/Log");
        }
        // The device identifier makes the file name unique per device, so each call to Init starts
        // that device's log afresh.
        fileName = SystemInfo.deviceUniqueIdentifier + ".txt";
        filePath = Application.persistentDataPath + "/Log/" + fileName;

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
        fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
        sw = new StreamWriter(fs);
        sw.Close();
        sw.Dispose();
        fs.Close();
        fs.Dispose();
    }
    public static void Debug(String w)
    {
        if (enable)
        {
            String str = System.DateTime.Now.ToString() + " " + w;
            UnityEngine.Debug.Log(str);
            WriteLog("Debug:" + str);
        }
    }
    public static void Warning(String w)
    {
        if (enable)
        {
            String str = System.DateTime.Now.ToString() + " " + w;
            UnityEngine.Debug.LogWarning(str);
            WriteLog("Warning:" + str);
        }
    }
    public static void Error(String e)
    {
        if (enable)
        {
            String str = System.DateTime.Now.ToString() + " " + e;
            UnityEngine.Debug.LogError(str);
            WriteLog("Error:" + str);
        }
    }
    /// <summary>
    /// Each call opens the file, appends one line and closes it, so every entry reaches disk at
    /// once; it relies on Init having set filePath first.
    /// </summary>
    private static void WriteLog(string log)
    {
        sw = new StreamWriter(filePath, true);
        sw.WriteLine(log);
        sw.Close();
        sw.Dispose();
    }
}
