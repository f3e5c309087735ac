// Stand-in for the maker's AbLog logging library: a log file per program under
// LocalApplicationData\<CompanyName>\<AppName>\<AppName>.log, and a buffer of the last entries
// for bug reports. Entries before Startup are only buffered.
using System;
using System.Collections.Generic;
using System.IO;
using AbCommons.Models;
using AbLog.Enumerations;

namespace AbLog
{
    public class Log
    {
        private const int BufferSize = 200;
        private static Log _instance;
        private readonly Queue<string> _buffer = new Queue<string>();
        private readonly object _lock = new object();
        private string _file;
        private AbLogLevel _level = AbLogLevel.LogLevelMax;

        public static Log Instance => _instance ?? (_instance = new Log());

        public void Startup(AppInformation appInformation, AbLogLevel level = AbLogLevel.Info)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                appInformation.CompanyName ?? "", appInformation.AppName ?? "");
            Directory.CreateDirectory(folder);
            lock (_lock)
            {
                _level = level;
                _file = Path.Combine(folder, appInformation.AppName + ".log");
            }
            Info("Startup " + appInformation.AppName + " " + appInformation.Version);
        }

        public void Error(object message) => Write(AbLogLevel.Error, message);

        public void Info(object message) => Write(AbLogLevel.Info, message);

        public void Debug(object message) => Write(AbLogLevel.Debug, message);

        public void Shutdown()
        {
            Info("Shutdown");
            lock (_lock) _file = null;
        }

        public List<string> FetchBufferedLogItems()
        {
            lock (_lock) return new List<string>(_buffer);
        }

        private void Write(AbLogLevel level, object message)
        {
            if (level > _level) return;
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message;
            lock (_lock)
            {
                _buffer.Enqueue(line);
                if (_buffer.Count > BufferSize) _buffer.Dequeue();
                if (_file == null) return;
                try
                {
                    File.AppendAllText(_file, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
