/*
 * Serializable pair that maps a SkinCategory to its display name, which ItemsData returns
 * untranslated.
 */
using System;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class SkinCategoryName
    {
        public SkinCategory category;
        public string categoryName;
    }
}
