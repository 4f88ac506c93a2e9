using System;

namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Tells whether API keys are checked and whether a given key is valid.
    /// </summary>
    public interface IGetApiKeyQuery
    {
        bool IsEnabled { get; }
        bool IsValid(string apiKey);
    }

    /// <summary>
    /// One API key held in memory, compared exactly.
    /// </summary>
    public class InMemoryGetApiKeyQuery : IGetApiKeyQuery
    {
        private readonly string _apiKey;

        public InMemoryGetApiKeyQuery(bool isEnabled, string apiKeyGuid)
        {
            IsEnabled = isEnabled;
            _apiKey = apiKeyGuid;
        }

        public bool IsEnabled { get; }

        public bool IsValid(string apiKey) => string.Equals(apiKey, _apiKey, StringComparison.Ordinal);
    }
}
