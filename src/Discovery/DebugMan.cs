/*
 * Wraps Unity console logging and keeps an error log file under the app's persistent data path.
 * Constructing an instance renames any existing log to the "previous" name, so later LogError
 * calls start a new file. LogError prefixes each message with the caller chain and writes it to
 * that file and to the Unity console.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using DeviceType = UnityEngine.DeviceType;
using UnityEngine;

namespace Discovery
{
    public class DebugMan
    {
        private const string sAppLogName = "applog.txt";
        private const string sPreviousAppLogName = "applog_previous.txt";

        public DebugMan()
        {
            if (ApplicationStorage.ExistsFile(UnityEngine.Application.persistentDataPath + ApplicationStorage.sPathDelimiter + sAppLogName))
            {
            ApplicationStorage.MoveFile(UnityEngine.Application.persistentDataPath + ApplicationStorage.sPathDelimiter + sAppLogName, UnityEngine.Application.persistentDataPath + ApplicationStorage.sPathDelimiter + sPreviousAppLogName);
            }
        }

        public void Log(string msg)
        {
            UnityEngine.Debug.Log(msg);            
        }

        public void Log(string msg, Color col)
        {
            UnityEngine.Debug.Log(msg);
        }

        public void LogError(string msg, Exception ex)
        {
            StackTrace stackTrace = new StackTrace();
            StackFrame[] stackFrames = stackTrace.GetFrames();
            string trace = string.Empty;
            // Walks from the outermost frame inward, stopping before frame 0 (LogError itself).
            // For example, frames [LogError, Save, Update] give "Update->Save".
            for (int i = stackFrames.Length - 1; i > 1; i--)
            {
                trace += stackFrames[i].GetMethod().Name + "->";
            }
            trace += stackFrames[1].GetMethod().Name;
            msg = trace + " : " + msg;

            if (ex != null)
                msg += " - Exception : " + ex.Message;

            try
            {
                // Opens the file in append mode, so each call adds one timestamped line.
                using (StreamWriter sw = new StreamWriter(UnityEngine.Application.persistentDataPath + ApplicationStorage.sPathDelimiter + sAppLogName, true))
                     sw.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] : " + msg);
            }
            catch (Exception e)
            {
                // A failed file write is reported, but the message below still reaches the
                // console.
                UnityEngine.Debug.LogError(e.Message);
            }

            UnityEngine.Debug.LogError(msg);
        }
        public void LogConsole(string msg)
        {
            UnityEngine.Debug.Log(msg);
        }
    }
}
