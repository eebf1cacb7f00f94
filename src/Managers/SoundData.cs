/*
 * Holds the audio clips assigned in the Inspector: music themes, UI feedback sounds and in-game
 * event sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    [Serializable]
    public class SoundData
    {
        /// <summary>
        /// Clip fields left unassigned deserialize as null; EatFood alone starts non-null, as an
        /// empty list, so its users may meet zero clips.
        /// </summary>
        public AudioClip MenuTheme;
        public AudioClip GameTheme;
        public AudioClip RegularButton;
        public AudioClip WindowClose;
        public AudioClip WindowSelfOpen;
        public AudioClip TabChange;
        public AudioClip GetGoodie;
        public AudioClip Buy;
        public AudioClip NotEnough;
        public AudioClip TimerTick;
        /// <summary>
        /// One clip is picked at random on each bite.
        /// </summary>
        public List<AudioClip> EatFood = new List<AudioClip>();
        public AudioClip EatPlayer;
        public AudioClip EatBooster;
        public AudioClip EatPoison;
        public AudioClip Explosion;
        public AudioClip OnFire;
        public AudioClip OnFrize;
        public AudioClip ApocalypseStarted;
        public AudioClip ApocalypseTick;
    }
}
