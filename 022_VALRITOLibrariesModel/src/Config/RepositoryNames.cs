/*
 * Six repository name constants; some are plural, MessageType and EndPoint singular, so use each
 * text exactly as written.
 */
namespace VALRITO.Libraries.Model.Config
{
    public static class RepositoryNames
    {
        public const string Integrations = "Integrations";
        public const string Services = "Services";
        public const string Contracts = "Contracts";
        public const string MessageType = "MessageType";
        public const string EndPoint = "EndPoint";
        public const string Systems = "Systems";
    }
}
