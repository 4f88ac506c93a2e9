/*
 * Keeps one settings object in memory, loaded from a JSON file at construction. It is replaced
 * only through WriteTo, which rewrites the file and can notify listeners.
 */
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;

namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Settings kept as JSON in one file, read once when created.
    /// </summary>
    public class SettingsService<T> : ISettingsService<T>
    {
        private readonly string _path;
        private readonly object _writeLock = new object();

        public SettingsService(string path)
        {
            _path = path;
            CurrentValue = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public T CurrentValue { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void WriteTo(T value, bool notify = true)
        {
            lock (_writeLock)
            {
                // The file is written before CurrentValue changes, so a failed write leaves the
                // old value in place.
                File.WriteAllText(_path, JsonConvert.SerializeObject(value, Formatting.Indented));
                CurrentValue = value;
            }

            if (notify)
            {
                // Raised outside the lock, and always naming CurrentValue, whichever settings
                // changed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentValue)));
            }
        }
    }
}
