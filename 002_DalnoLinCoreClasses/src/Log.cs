using DalnoLin.Core.Classes;
using System;
using System.IO;

namespace DalnoLin.Devices
{
    /// <summary>
    /// Journal de l'application : lignes datées ajoutées à Log/dalnoLin.log du dossier de données.
    /// Les photos sont traitées en parallèle, d'où le verrou ; une écriture ratée est ignorée.
    /// </summary>
    public static class Log
    {
        private static readonly object m_lock = new object();

        public static void Debug(string _message)
        {
            Write("DEBUG", _message);
        }

        public static void Info(string _message)
        {
            Write("INFO", _message);
        }

        public static void Error(string _message)
        {
            Write("ERROR", _message);
        }

        public static void Error(string _message, Exception _exception)
        {
            Write("ERROR", _message + Environment.NewLine + _exception);
        }

        public static void Error(Exception _exception)
        {
            Write("ERROR", _exception?.ToString());
        }

        private static void Write(string _level, string _message)
        {
            try
            {
                string _logFolder = Path.Combine(Settings.DataFolder, "Log");
                lock (m_lock)
                {
                    Directory.CreateDirectory(_logFolder);
                    File.AppendAllText(Path.Combine(_logFolder, "dalnoLin.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{_level}] {_message}{Environment.NewLine}");
                }
            }
            catch
            {
                // le journal ne doit jamais interrompre l'application
            }
        }
    }
}
