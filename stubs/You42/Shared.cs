// Stand-in for the You42 backend SDK (and its server): shared enums and models, and the SDK's log helper. Not the vendor's code.
namespace You42.Core.Shared
{
    public enum AuthenticationMethods
    {
        DEFAULT,
        EMAIL_ID,
        VALIDATION,
        FACEBOOK_ID
    }

    public enum Languages
    {
        ENGLISH,
        SPANISH,
        FRENCH,
        GERMAN,
        ITALIAN,
        PORTUGUESE
    }
}

namespace You42.Core.Shared.Models
{
    /// <summary>A container's name and its published version.</summary>
    public class ContainerModel
    {
        public string Name { get; set; }
        public int Version { get; set; }
    }

    /// <summary>A language's id (the Languages value) and its name.</summary>
    public class LanguageModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace You42.Logging
{
    /// <summary>Prints the SDK's lines, prefixed "[You42] ".</summary>
    internal static class Log
    {
        public static void Info(string message)
        {
            UnityEngine.Debug.Log("[You42] " + message);
        }
    }
}
