/*
 * Appends each message as a line to a prefix_yyyyMMdd.txt file in a DataLog folder under the
 * application folder, one file per day, with a static lock serializing writes from all instances.
 */
using System;
using System.IO;

public class DataLog
{
    static readonly object lockLog = new object();
    string strPath = AppDomain.CurrentDomain.BaseDirectory + "/DataLog";
    public string strPrefix = "Log";

    public DataLog()
    {
        Directory.CreateDirectory(strPath);
    }

    public void GeneralLog(string strMessage)
    {
        lock (lockLog)
        {
            File.AppendAllText(strPath + "/" + strPrefix + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", strMessage + Environment.NewLine);
        }
    }
}
