/*
 * Invokes save and load completion callbacks so that a null callback does nothing, and any
 * exception thrown by the callback is logged through Unity instead of escaping into the code that
 * reports the result.
 */
using System;

namespace Branevia.HorizonChase.Input.Platform
{
    internal static class DelegateExtensions
    {
        public static void SafeCall(this OnSaveFinished onSaveFinished, ESaveDataResult result)
        {
            try
            {
                if (onSaveFinished != null)
                {
                    onSaveFinished(result);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
		
        public static void SafeCall(this OnRestoreFinished onRestoreFinished, ELoadDataResult result)
        {
            try
            {
                if (onRestoreFinished != null)
                {
                    onRestoreFinished(result);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
		
        /// <summary>
        /// The load overload passes the data array through to the callback unchanged, whatever the
        /// result value is.
        /// </summary>
        public static void SafeCall(this OnLoadFinished onLoadFinished, ELoadDataResult result, byte[] data)
        {
            try
            {
                if (onLoadFinished != null)
                {
                    onLoadFinished(result, data);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
    }
}
