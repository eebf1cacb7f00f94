/*
 * Alternates a fire particle effect between burning and idle on a repeating timetable and exposes
 * its radius, burning factor and current state to other code. Each enable starts a coroutine that
 * applies the current state, waits the seconds stored at the current index of _alternationFigure,
 * then flips the state and moves to the next index, wrapping to 0 after the last. _startWithIdle
 * decides whether the first stage is idle or burning.
 */
using System.Collections;
using System.Collections.Generic;
using SyvaNix.WelraTro.Managers;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class FireTrap : MonoBehaviour
    {
        [Header("Effect")]
        [SerializeField] private float _coverageRadius;
        [SerializeField] private float _burningFactor;
        
        [Header("View")]
        [SerializeField] private ParticleSystem _fireView;
        
        [Header("Alternation Setup")]
        [SerializeField] private bool _startWithIdle;
        /// <summary>
        /// Stage durations in seconds; an empty list throws on the first wait.
        /// </summary>
        [SerializeField] private List<float> _alternationFigure;

        [Header("Stats")]
        [SerializeField] [ShowOnly] private int _currentStageIndex;
        [SerializeField] [ShowOnly] private bool _isFiring;

        private Coroutine _alternationRoutine;

        public bool IsFiring=>_isFiring;

        public float BurningFactor=>_burningFactor;

        public float CoverageRadius => _coverageRadius;

        void OnEnable()
        {
            _isFiring = !_startWithIdle;
            _currentStageIndex = 0;
            
            // OnDisable stops the running cycle (disabling the component alone does not), so each
            // enable starts a fresh cycle from index 0.
            _alternationRoutine = StartCoroutine(AlternationRoutine());
        }

        private void OnDisable()
        {
            StopCoroutine(_alternationRoutine);
        }
        
        IEnumerator AlternationRoutine()
        {
            while (enabled)
            {
                SetFiring(_isFiring);
                
                yield return new WaitForSeconds(_alternationFigure[_currentStageIndex]);

                _isFiring = !_isFiring;
                // With three entries the index runs 0, 1, 2, 0, so the stage at index 0 switches
                // between burning and idle on each pass.
                _currentStageIndex = (_currentStageIndex == _alternationFigure.Count-1) ? 0 : _currentStageIndex + 1;
            }
        }

        void SetFiring(bool val)
        {
            if (val==true)
            {
                _fireView.Play(true);
                _isFiring = true;
                return;
            }
            
            _fireView.Stop(true);
            _isFiring = false;
        }
    }
}
