/*
 * ScriptableObject asset holding the same textures and animation that the tournament podium
 * stores.
 */
using System;
using UnityEngine;

namespace com.branevia.retroracers.model.item.game.race.ui
{
    [Serializable]
    public class RaceUIData : ScriptableObject
    {
        public Texture DayTexture;
        public Texture NightTexture;
        public Texture AlphaTexture;
        public AnimationClip EnvironmentAnimation;
    }
}
