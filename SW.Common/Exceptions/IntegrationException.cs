using System;
using SW.Common.Helpers;

namespace SW.Common.Exceptions
{
    /// <summary>
    /// The message is a resource key or, when no resource has that key, the text itself.
    /// </summary>
    public class IntegrationException : Exception
    {
        public IntegrationException(string keyOrMessage, params object[] args)
            : base(ResourceHelper.GetResourceString(keyOrMessage, args) ?? keyOrMessage)
        {
        }

        public IntegrationException(string keyOrMessage, Exception inner, params object[] args)
            : base(ResourceHelper.GetResourceString(keyOrMessage, args) ?? keyOrMessage, inner)
        {
        }

        public Action AdditionalAction { get; set; }
    }

    public class WarningException : IntegrationException
    {
        public WarningException(string keyOrMessage, params object[] args) : base(keyOrMessage, args)
        {
        }
    }

    public class ConfigException : IntegrationException
    {
        public ConfigException(string keyOrMessage, params object[] args) : base(keyOrMessage, args)
        {
        }

        public ConfigException(string keyOrMessage, Exception inner, params object[] args) : base(keyOrMessage, inner, args)
        {
        }
    }

    public class UserAbortedException : IntegrationException
    {
        public UserAbortedException() : base("UserAborted")
        {
        }

        public UserAbortedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a check-in found purchased parts missing in the vault and the user chose to synchronise them.
    /// </summary>
    public class SyncPartsRequiredException : IntegrationException
    {
        public SyncPartsRequiredException() : base("SyncPartsRequired")
        {
        }
    }
}
