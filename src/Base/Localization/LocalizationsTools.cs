/*
 * Static helpers over the I2 localization manager. A string extension fetches a translation and
 * fills numbered placeholders, and console commands set, cycle and list languages. Other helpers
 * fetch or add a Localize component on a GameObject and attach a single callback to it. Every
 * language change goes through LocalizationManager.CurrentLanguage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I2.Loc;
using Base.Utils.GameConsole;

namespace Base.Localization
{
    /// <summary>
    /// General tools for dealing with localizations.
    /// </summary>
    public static class LocalizationsTools
    {
        private const int k_MaxKeyLength = 40;

        // k_ParamsFormat can be n where n==0,1,2...
        private const string k_ParamsFormat = "{[X]}";

        /// <summary>
        /// Gets a localized string, then replaces any parameters in the default format with the arguments.
        /// The parameter within a localized string can be written as e.g. {[0]}, {[1]}, {[2]}, ...
        /// Most times you don't need this class, this is an extra for when you are creating strings on the fly.
        /// </summary>
        /// <param name="locKey">Localization key</param>
        /// <param name="args">Arguments e.g. "{[0]}" will be replaced with args[0]</param>
        /// <returns>The localized string, with each nth parameter replaced with args[n] where it is found.</returns>
        public static string LocalizeWithParams(this string locKey, params string[] args)
        {
            string locString = LocalizationManager.GetTranslation(locKey);

            // Placeholders are replaced in index order. Example: the translation "{[0]} of {[1]}"
            // with args "3" and "5" becomes "3 of 5". Placeholders with no matching argument stay
            // as written, and extra arguments are ignored.
            for (int i = 0; i < args.Length; ++i)
            {
                string strk = k_ParamsFormat.Replace("X", i.ToString());
                locString = locString.Replace(strk, args[i]);
            }
            return locString;    
        }

        #region Development Console Commands
        [ConsoleCommand(Command = "set_language", Description = "sets the current language")]
        public static void ChangeLang(IConsole console, params string[] args)
        {
            // Exactly one argument is accepted.
            if (args.Length == 0) { console.WriteLine("no language provided!"); return; }
            if (args.Length > 1) { console.WriteLine("too many parameters!"); return; }

            string language = args[0];

            // language code check
            bool isCode = LocalizationManager.HasLanguage(language);
            // If HasLanguage rejects the argument, it is converted with GetLanguageFromCode; a
            // blank result rejects it and leaves the current language unchanged.
            if (!isCode)
            {
                // language check
                language = LocalizationManager.GetLanguageFromCode(language);
                if (String.IsNullOrWhiteSpace(language))
                {
                    console.WriteLine("language not supported!");
                    return;
                }
            }

            LocalizationManager.CurrentLanguage = language;
            console.WriteLine("language set to " + language);
        }


        [ConsoleCommand(Command = "next_language", Description = "changes the language with the next one")]
        public static void NextLang(IConsole console)
        {
            string curr = LocalizationManager.CurrentLanguage;
            List<string> langs = LocalizationManager.GetAllLanguages();
            // Stays 0 when the current language is not in the list, so the first language is
            // chosen.
            int next = 0;

            int cnt = langs.Count;
            if (cnt == 0) { console.WriteLine("no languages loaded!"); return; }

            // Example: with English, French and German loaded and German current, i is 2 and next
            // becomes 3, which wraps to 0, so English follows.
            for (int i = 0; i < cnt; ++i)
            {
                if (langs[i] == curr)
                {
                    next = i + 1;
                    if (next >= cnt) { next = 0; }
                    break;
                }
            }

            LocalizationManager.CurrentLanguage = langs[next];
            console.WriteLine("language set to " + LocalizationManager.CurrentLanguage);
        }

        [ConsoleCommand(Command = "languages", Description = "lists all languages and says which is current")]
        public static void GetLang(IConsole console)
        {
            IList<string> langs = LocalizationManager.GetAllLanguages();
            foreach (var lang in langs) { console.WriteLine(lang); }

            console.WriteLine("curr language: " + LocalizationManager.CurrentLanguage);
        }
        #endregion


        /// <summary>
        /// Gets a specific localize component from a gameObject, failing that, issues a new component with which to localize.
        /// This is generally avoided since prebuilt and main menu gui use localsies as compoennets.
        /// </summary>
        /// <param name="gameObject">The game object</param>
        /// <returns>The localize component for the game object</returns>
        public static Localize GetLocalizeComponent(UnityEngine.GameObject gameObject)
        {
            Localize loc = gameObject.GetComponent<Localize>();
            // create if none found.
            if (loc == null) {loc = gameObject.gameObject.AddComponent<Localize>();}
            return loc; 
        }

        /// <summary>
        /// Gets a specific localize component from a gameObject, adds on a callback for when localized by name.
        /// This is generally avoided since prebuilt and main menu gui use localsies as compoennets.
        /// </summary>
        /// <param name="gameObject">The game object</param>
        /// <param name="localizeEvent">The callback invoked when the component localizes</param>
        public static Localize GetLocalizeComponent(UnityEngine.GameObject gameObject, UnityEngine.Events.UnityAction localizeEvent)
        {
            Localize localize = GetLocalizeComponent(gameObject);
            // only one listener per component.
            localize.LocalizeEvent.RemoveAllListeners();
            localize.LocalizeEvent.AddListener(localizeEvent);
           
            return localize;
        }
    }  
}
