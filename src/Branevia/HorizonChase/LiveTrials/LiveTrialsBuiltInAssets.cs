/*
 * Keeps a list of audio clips shipped with the game so race music can be found by clip name
 * without an asset bundle, and reports whether a given object is one of those clips.
 */
using System.Collections.Generic;
using System.Linq;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.LiveTrials
{
    [CreateAssetMenu]
    public class LiveTrialsBuiltInAssets:SingletonResourceScriptableObject<LiveTrialsBuiltInAssets>
    {
        public List<AudioClip> BuiltInMusic;

        /// <summary>
        /// Returns the first clip whose name equals id, or null when no clip matches.
        /// </summary>
        public AudioClip GetMusicMyId(string id)
        {
            return BuiltInMusic.FirstOrDefault(clip => clip.name == id);
        }

        public bool IsBuiltIn(Object asset)
        {
            var audioClip = asset as AudioClip;
            if (audioClip != null)
            {
                return BuiltInMusic.Contains(audioClip);
            }
            return false;
        }
    }
}
