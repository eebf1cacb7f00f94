// Stand-in for UnityEngine.UI's ScrollRect, GridLayoutGroup, LayoutElement and CanvasScaler: stored layout values, no layout pass.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [SerializeField] Vector2 m_Normalized;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>The horizontal scroll position, 0 (left) to 1 (right); a change fires onValueChanged with both axes.</summary>
        public float horizontalNormalizedPosition
        {
            get => m_Normalized.x;
            set
            {
                if (value == m_Normalized.x) return;
                m_Normalized.x = value;
                m_OnValueChanged.Invoke(m_Normalized);
            }
        }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] int m_ConstraintCount = 2;
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }
    }

    /// <summary>
    /// Empty here: Unity's LayoutElement sizing properties, such as minWidth, preferredHeight and
    /// flexibleWidth, do not exist.
    /// </summary>
    public class LayoutElement : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }
}
