// Stand-in for UnityEngine.UI.Extensions.Gradient (a vertex-colour effect): it keeps its two colours; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class Gradient : MonoBehaviour
    {
        [SerializeField] Color m_Vertex1 = Color.white, m_Vertex2 = Color.black;
        public Color Vertex1 { get => m_Vertex1; set => m_Vertex1 = value; }
        public Color Vertex2 { get => m_Vertex2; set => m_Vertex2 = value; }
    }
}
