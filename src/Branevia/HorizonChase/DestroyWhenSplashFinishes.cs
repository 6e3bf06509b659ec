/*
 * Polls once per frame until Unity's splash screen reports finished, waits DelayAfterSplash more
 * seconds, then destroys the whole GameObject this component sits on.
 */
using UnityEngine.Rendering;
using System.Collections;
using UnityEngine;

namespace Branevia.HorizonChase
{
	public class DestroyWhenSplashFinishes : MonoBehaviour
	{
        [Header("Config")]
        public float DelayAfterSplash;

        private IEnumerator Start()
        {
            while (!SplashScreen.isFinished)
            {
                yield return null;
            }

            yield return new WaitForSeconds(DelayAfterSplash);

            Destroy( gameObject );
        }
	}
}
