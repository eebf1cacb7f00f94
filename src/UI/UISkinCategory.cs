/*
 * Tags a UI element with a skin category that can be read or reassigned, and caches its
 * RectTransform and LayoutElement in Awake.
 */
using SyvaNix.WelraTro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UISkinCategory : MonoBehaviour
    {
        [SerializeField] private SkinCategory _category = SkinCategory.None;
        
        public SkinCategory Category => _category;

        public RectTransform RectTrans { get; private set; }
        public LayoutElement LayoutElem { get; private set; }


        private void Awake()
        {
            // Both stay null until Awake runs, and LayoutElem stays null if the object has none.
            RectTrans = GetComponent<RectTransform>();
            LayoutElem = GetComponent<LayoutElement>();
        }
        
        
        public void SetCategory(SkinCategory cat)
        {
            _category = cat;
        }
    }
}
