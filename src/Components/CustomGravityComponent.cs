using UnityEngine;

namespace SyvaNix.WelraTro
{
    /// <summary>
    /// Players move with the rigidbody's gravity off; this is enabled while a player falls and
    /// pulls it down.
    /// </summary>
    public class CustomGravityComponent : MonoBehaviour
    {
        [SerializeField] private float _acceleration = 20f;
        private Rigidbody _rigidbody;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            _rigidbody.AddForce(Vector3.down * _acceleration, ForceMode.Acceleration);
        }
    }
}
