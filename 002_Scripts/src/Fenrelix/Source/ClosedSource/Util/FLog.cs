using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

// Lets a listener rewrite each log line: once for the log file (forUnityConsole false), once for the console.
public delegate void FLogUpdateHandler(ref string text, bool forUnityConsole);

// The log file: once Init has run, every line the game logs (Debug.Log writes to the console) also goes to
// persistentDataPath/<filename>. The older logs are kept as <name>.1<ext>, <name>.2<ext>, ... up to the count.
public static class FLog
{
    #region Members

    static List<string> mFilenames = new List<string>();
    static StreamWriter mFile;
    static List<FLogUpdateHandler> mUpdateHandlers = new List<FLogUpdateHandler>();

    #endregion

    #region Setup

    public static void Init(string filename, int filesToKeep)
    {
        if (mFile != null)
        {
            return;
        }

        string path = Path.Combine(Application.persistentDataPath, filename);
        string stem = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
        string ext = Path.GetExtension(path);

        mFilenames.Add(path);
        for (int i = 1; i < filesToKeep; i++)
        {
            mFilenames.Add(stem + "." + i + ext);
        }

        // shift the older logs down, dropping the oldest
        for (int i = mFilenames.Count - 1; i > 0; i--)
        {
            if (File.Exists(mFilenames[i - 1]))
            {
                FUtil.MoveFileWithOverwrite(mFilenames[i - 1], mFilenames[i]);
            }
        }

        mFile = new StreamWriter(path, false, new UTF8Encoding(false));
        mFile.AutoFlush = true;
        Console.SetOut(new LogWriter(Console.Out));
    }

    // Adds the log files that exist (newest first), e.g. to attach them to a bug report.
    public static void AddFilenameList(List<string> filenameList)
    {
        foreach (string filename in mFilenames)
        {
            if (File.Exists(filename))
            {
                filenameList.Add(filename);
            }
        }
    }

    // unique: do not add the handler when it is there already.
    public static void AddUpdateLogHandler(FLogUpdateHandler handler, bool unique)
    {
        if (!unique || !mUpdateHandlers.Contains(handler))
        {
            mUpdateHandlers.Add(handler);
        }
    }

    public static void RemoveUpdateLogHandler(FLogUpdateHandler handler)
    {
        mUpdateHandlers.Remove(handler);
    }

    #endregion

    #region Writing

    static string Update(string text, bool forUnityConsole)
    {
        foreach (FLogUpdateHandler handler in mUpdateHandlers.ToArray())
        {
            handler(ref text, forUnityConsole);
        }
        return text;
    }

    // Stands between the console and its writer: each whole line goes to the log file and on to the console.
    class LogWriter : TextWriter
    {
        TextWriter mConsole;
        StringBuilder mLine = new StringBuilder();

        public LogWriter(TextWriter console)
        {
            mConsole = console;
        }

        public override Encoding Encoding
        {
            get { return mConsole.Encoding; }
        }

        public override void Write(char value)
        {
            lock (mLine)
            {
                if (value != '\n')
                {
                    mLine.Append(value);
                    return;
                }

                string line = mLine.ToString().TrimEnd('\r');
                mLine.Length = 0;
                mFile.WriteLine(Update(line, false));
                mConsole.WriteLine(Update(line, true));
            }
        }
    }

    #endregion
}
