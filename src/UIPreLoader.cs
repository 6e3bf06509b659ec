/*
 * Preloads the UI once. After creating the input handler, it gathers every IPreLoad component
 * under Root, inactive ones included, and calls PreLoad on each; any that throw are logged and
 * skipped. Work is spread over frames when a slice runs past 100 ms. The static IsDone flag turns
 * true only after the last item plus one more frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class UIPreLoader : MonoBehaviour
{
    public static bool IsDone;

    public Transform Root;

    readonly List<IPreLoad> _targets = new List<IPreLoad>();

    private const long _timeSlice = 100;

    private IEnumerator Start()
    {
        InputHandler.CreateInstance();
        
        yield return null;
        Root.GetComponentsInChildren(true, _targets); // this is realy slow
        yield return null;

        Stopwatch sw = new Stopwatch();
        sw.Start();

        for (int i = 0; i < _targets.Count; i++)
        {

            try
            {
                _targets[i].PreLoad();
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("[UIPreLoader] Exception thrown by {0}: {1}", ((Component)(object)_targets[i]).name, e);
            }

            // Wait a frame if more than 100ms have passed processing...
            if (sw.ElapsedMilliseconds > _timeSlice)
            {
                sw.Reset();
                // Keeps yielding while the last frame took over 100 ms of unscaled time, so
                // loading resumes only after a frame within budget; Reset and then Start restart
                // the slice timer from zero.
                do yield return null; while ((1000.0f * Time.unscaledDeltaTime) > _timeSlice);
                sw.Start();
            }
        }

        yield return null;
        
        IsDone = true;
    }
}
