// Replacement for I2 Localization (I2.Loc): terms are looked up in per-language tables, loaded from
// Resources/I2Languages.json beside the program if present ({"EN": {"term": "text", ...}, "RU": {...}}) or filled by the
// host and tests; a term with no translation answers itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, Dictionary<string, string>> _sources;
        static LocalizationManager() { Engine.Resetting += () => { _sources = null; CurrentLanguage = null; }; }

        /// <summary>Translations by language code, then term. Loaded on first use; cleared on Engine.Reset.</summary>
        public static Dictionary<string, Dictionary<string, string>> Sources
        {
            get
            {
                if (_sources != null) return _sources;
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.json");
                _sources = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
                    : new Dictionary<string, Dictionary<string, string>>();
                return _sources;
            }
        }

        /// <summary>The language code in use; unset or unknown, the first loaded language is used.</summary>
        public static string CurrentLanguage { get; set; }

        public static string GetTranslation(string Term)
        {
            var table = CurrentLanguage != null && Sources.TryGetValue(CurrentLanguage, out var t) ? t : Sources.Values.FirstOrDefault();
            return table != null && Term != null && table.TryGetValue(Term, out var text) ? text : Term;
        }
    }

    /// <summary>The component that shows a term's translation. It keeps the term; showing it in the object's
    /// UnityEngine.UI.Text is the join with the UI stand-in (see Translation).</summary>
    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm;
        public string Term => mTerm;
        public string Translation => LocalizationManager.GetTranslation(mTerm);
        public void SetTerm(string primary) => mTerm = primary;
    }
}
