/*
 * Appends text messages to the log file named by pathLog. Start opens the file and keeps the
 * writer until End closes it. Outside that span, each Write opens, writes, flushes and closes the
 * file by itself. When pathLog is null or empty, nothing is written.
 */
using System;
using System.IO;

namespace drabetia.share.utils
{
    public class CMyLog
    {
        private string? _pathLog;
        private StreamWriter? w;


        public string? pathLog { get => _pathLog; set => _pathLog = value; }

        public void Open()
        {
            try
            {
                if (string.IsNullOrEmpty(pathLog))
                    return;
                // Creates the file when it does not exist and puts writes at its end.
                w = File.AppendText(pathLog);
            }
            catch (Exception)
            {
                // After a failure w stays null, so later writes return without output.
                Close();
            }
        }

        public void Close()
        {
            try
            {
                if (w != null)
                {
                    w.Close();
                    w.Dispose();
                    w = null;
                }
            }
            catch (Exception)
            {
            }

        }
        public void Start()
        {
            Open();
            WriteLine("Start-----------------------------------");
            WriteLine($"{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}");
        }
        public void End()
        {
            WriteLine("End-------------------------------------");
            Close();
        }

        public void Write(string Message, bool linefeed)
        {
            // Remembers whether this call opened the writer, so it closes only a writer it opened
            // itself and leaves one opened by Start in place.
            bool bOpenAndCLose = false;
            if (w == null)
            {
                Open();
                bOpenAndCLose = true;
            }
            if (w == null)
                return;
            if (linefeed)
                w.WriteLine(Message);
            else
                w.Write(Message);
            w.Flush();
            if (bOpenAndCLose)
                Close();
        }

        public void Write(string Message)
        {
            Write(Message, false);
        }
        public void WriteLine(string Message)
        {
            Write(Message, true);
        }
    }
}
