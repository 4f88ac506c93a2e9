using System.ComponentModel;

namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Holds the agent's settings and saves them; PropertyChanged names "CurrentValue" when the
    /// settings are replaced.
    /// </summary>
    public interface ISettingsService<T> : INotifyPropertyChanged
    {
        T CurrentValue { get; }

        /// <summary>
        /// Saves the value to the settings file and makes it current. With notify false the
        /// change is saved without raising PropertyChanged.
        /// </summary>
        void WriteTo(T value, bool notify = true);
    }
}
