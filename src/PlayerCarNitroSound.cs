/*
 * Plays a PlayerCar's nitro audio: an intro group when nitro or boost starts, a loop once that
 * intro finishes, an end group when it ends and a separate group on failure. _playingSounds holds
 * the sources of the current intro or loop so the end and retry/quit handlers can stop them. Boost
 * events reuse the nitro handlers with a dummy argument.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Input.Model;
using UnityEngine;

public class PlayerCarNitroSound : MonoBehaviour
{
    private PlayerCar m_car;
    
    private readonly List<AudioSource> _playingSounds = new List<AudioSource>();

    public void Initialize(PlayerCar p_car)
    {
        m_car = p_car;
        m_car.OnNitro += HandleOnNitroStart;
        m_car.OnNitroEnd += HandleOnNitroEnd;
        m_car.OnNitroFail += HandleOnNitroFail;
        m_car.OnBoostStart += HandleBoostStart;
        m_car.OnBoostAnimationEnd += HandleBoostAnimationEnd;

        RRApplication.Instance.Game.OnRetryOrQuit += StopAllSound;
    }

    private void HandleBoostAnimationEnd()
    {
        HandleOnNitroEnd(0);
    }

    private void HandleBoostStart()
    {
        HandleOnNitroStart(0);
    }

    private void HandleOnNitroStart(int p_nitrosLeft)
    {
        // Cancels a pending WaitForNitroLoop from an earlier start so only one loop can follow
        // this intro.
        StopAllCoroutines();
        _playingSounds.Clear();
        const string l_nitroGroupIntro = "sfx_player_nitro_intro";
        IUserId l_player = m_car.UserId;
        var l_listOfSound = _playingSounds;
        // The list is passed in to be filled with the sources started here, and WaitForNitroLoop
        // reads its first entry.
        AudioManager.PlaySoundOnController(l_nitroGroupIntro, l_player, false, l_listOfSound);
        StartCoroutine(WaitForNitroLoop());
    }

    private IEnumerator WaitForNitroLoop()
    {
        // Checks once per frame, waiting first for the intro to begin and then for it to finish,
        // before swapping the list over to the loop group.
        while (!_playingSounds[0].isPlaying)
            yield return null;

        while (_playingSounds[0].isPlaying)
            yield return null;
        
        _playingSounds.Clear();
        AudioManager.PlaySoundOnController("sfx_player_nitro_loop", m_car.UserId, true, _playingSounds);
    }

    private void HandleOnNitroEnd(int p_ignored)
    {
        // Stopping the coroutine first keeps the loop from starting after the end sound.
        StopAllCoroutines();
        foreach (var l_playingSound in _playingSounds)
            l_playingSound.Stop();
            
        AudioManager.PlaySoundOnController("sfx_player_nitro_end", m_car.UserId);
    }

    private void HandleOnNitroFail()
    {
        AudioManager.PlaySoundOnController("sfx_player_nitro_fail", m_car.UserId);
    }

    private void StopAllSound()
    {
        foreach (var l_playingSound in _playingSounds)
            l_playingSound.Stop();
    }

    internal void RemoveListeners()
    {
        if (m_car != null)
        {
            m_car.OnNitro -= HandleOnNitroStart;
            m_car.OnNitroEnd -= HandleOnNitroEnd;
            m_car.OnNitroFail -= HandleOnNitroFail;
            m_car.OnBoostStart -= HandleBoostStart;
            m_car.OnBoostAnimationEnd -= HandleBoostAnimationEnd;
        }
    }
}
