// Stand-in for the You42 backend SDK (and its server): languages. Not the vendor's code.
using System;
using You42.Core.Shared;
using You42.Core.Shared.Models;
using You42.Logging;

namespace You42.Core.Client
{
    public static class Localization
    {
        static Languages language = Languages.ENGLISH;

        /// <summary>Answers the language's id and name (e.g. "English"), or null for a language the server doesn't have; the flag is not used here (one local server).</summary>
        public static void GetLanguageInfo(Languages lang, Action<LanguageModel> cb, bool refresh)
        {
            if (!Enum.IsDefined(typeof(Languages), lang))
            {
                cb(null);
                return;
            }
            string name = lang.ToString();
            cb(new LanguageModel() { Id = (int)lang, Name = name.Substring(0, 1) + name.Substring(1).ToLowerInvariant() });
        }

        public static void SetLanguage(Languages lang, Action<bool> cb)
        {
            language = lang;
            Log.Info("Language set to " + language + ".");
            cb(true);
        }
    }
}
