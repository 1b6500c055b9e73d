/*
 * Appends every logged error and exception, with the local time, message and stack trace, to
 * error_log.txt in the persistent data path. The object survives scene loads, and its static
 * handler stays subscribed only once.
 */
using System.IO;
using UnityEngine;

public class ExceptionLogger : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(this);
        // A logger of each scene load subscribes; removing first keeps one subscription.
        Application.logMessageReceived -= HandleLog;
        Application.logMessageReceived += HandleLog;
    }

    private static void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            File.AppendAllText(Application.persistentDataPath + "/error_log.txt",
                $"[{System.DateTime.Now}]\n{logString}\n{stackTrace}\n\n");
        }
    }
}
