/*
 * Gathers presentation settings for the Inspector: sounds, skins, bot name parts, outline colours,
 * player materials, and the timings and curves for growth, apocalypse text and the info canvas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    [Serializable]
    public class ViewData
    {
        public SoundData Sounds = new SoundData();
        public List<SkinData> Skins = new List<SkinData>();
        public BotNamesData BotNames = new BotNamesData();
        public List<Color> OutlineColors = new List<Color>();
        /// <summary>
        /// White unless the Inspector sets another colour.
        /// </summary>
        public Color OutlineDefaultColor = Color.white;
        public Material PlayerRegularMaterial;
        public Material PlayerDeadMaterial;
        public float PlayerGrowthTweenTime;
        /// <summary>
        /// Both curves start with no keys, and the materials start null until they are set in the
        /// Inspector.
        /// </summary>
        public AnimationCurve PlayerGrowthEasingCurve = new AnimationCurve();
        public AnimationCurve ApocalypseWritingEasingCurve = new AnimationCurve();
        public float PlayerInfoCanvasLerpSpeed;

        /// <summary>
        /// A bot's name is one first part and one second part, each used once per match.
        /// </summary>
        [Serializable]
        public class BotNamesData
        {
            public List<string> First = new List<string>();
            public List<string> Second = new List<string>();
        }
    }
}
