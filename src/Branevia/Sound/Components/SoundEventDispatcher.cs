using UnityEngine;

namespace Branevia.Sound.Components
{
    /// <summary>
    /// Plays sound groups from animation and UI events: flat, at this object's position, or
    /// following this object.
    /// </summary>
    public class SoundEventDispatcher : MonoBehaviour
    {
        public virtual void PlaySound2D(string groupName)
        {
            DoctorAudio.Play2D(groupName);
        }

        public virtual void PlaySound3D(string groupName)
        {
            DoctorAudio.Play3D(groupName, transform.position);
        }

        public virtual void PlaySound3DAttached(string groupName)
        {
            var sound = DoctorAudio.Play3D(groupName, transform.position);
            sound.AudioSource.transform.SetParent(transform, true);
        }
    }
}
