using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// The menu's camera: looks at the character on its podium from a fixed orbit.
    /// </summary>
    public class MenuCamera : MonoBehaviour
    {
        [SerializeField] private Vector3 _orbitOffset = new Vector3(0, 2, -6);

        public void Init()
        {
            gameObject.SetActive(true);
        }

        public void SetTargetForOrbit(Transform target)
        {
            transform.position = target.position + _orbitOffset;
            transform.LookAt(target);
        }
    }
}
