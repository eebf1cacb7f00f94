// Replacement for I2 Localization (I2.Loc): terms are looked up in per-language tables that tests fill; a term with no
// translation answers itself.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static LocalizationManager() { Engine.Resetting += () => { Sources.Clear(); CurrentLanguage = null; }; }

        /// <summary>Translations by language code, then term; cleared on Engine.Reset.</summary>
        public static readonly Dictionary<string, Dictionary<string, string>> Sources = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The language code in use; unset or unknown, the first language in Sources is used.</summary>
        public static string CurrentLanguage { get; set; }

        public static string GetTranslation(string Term)
        {
            var table = CurrentLanguage != null && Sources.TryGetValue(CurrentLanguage, out var t) ? t : Sources.Values.FirstOrDefault();
            return table != null && Term != null && table.TryGetValue(Term, out var text) ? text : Term;
        }
    }

    /// <summary>The component that shows a term's translation in its object's text; the stand-in only keeps the term.</summary>
    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm;
        public void SetTerm(string primary) => mTerm = primary;
    }
}
