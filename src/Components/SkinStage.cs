/*
 * Bundles the meshes, colliders and animators of one skin stage for SkinComponent, which toggles
 * stage objects and subscribes to the two colliders.
 */
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class SkinStage : MonoBehaviour
    {
        [SerializeField] SkinnedMeshRenderer _skinMesh;
        [SerializeField] SkinnedMeshRenderer _eyesMesh;
        [SerializeField] SkinnedMeshRenderer _eyesSmileMesh;
        /// <summary>
        /// SkinComponent listens only to trigger events on these two, not collisions.
        /// </summary>
        [SerializeField] public Collider MouthCollider;
        [SerializeField] public Collider PotentialEatZoneCollider;
        [SerializeField] public Animator MainAnimator;
        [SerializeField] public Animator EyesAnimator;
        [SerializeField] public Animator EyesSmileAnimator;

        public SkinnedMeshRenderer SkinMesh=>_skinMesh;

        public SkinnedMeshRenderer EyesMesh=>_eyesMesh;

        public SkinnedMeshRenderer EyesSmileMesh => _eyesSmileMesh;
    }
}
