/*
 * Empty marker component with no fields or behaviour of its own.
 */
using SyvaNix.WelraTro.Managers;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class FallRespawnPoint : MonoBehaviour
    {
    }
}
