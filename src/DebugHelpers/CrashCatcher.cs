/*
 * Shows a signal image whenever Unity logs an exception while this component is enabled. The image
 * is hidden again on each enable. The log callback then turns it on for LogType.Exception messages
 * only, so errors, asserts and warnings leave it hidden.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.DebugHelpers
{
    public class CrashCatcher : MonoBehaviour
    {
        [SerializeField] private Image _signalImage;
        
        private void OnEnable()
        {
            _signalImage.gameObject.SetActive(false);
            // Removed again in OnDisable, so the handlers do not build up with every enable.
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        private void OnLogMessageReceived(string condition, string trace, LogType type)
        {
            if (type == LogType.Exception)
            {
                _signalImage.gameObject.SetActive(true);
            }
        }
    }
}
