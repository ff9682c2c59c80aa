/*
 * Holds the sound effect, music and ambiance volumes, each starting at 1; at Init the music and
 * effect volumes are replaced by the saved settings when the save manager exists and has them.
 * PlaySound and the two music entry points record what was last asked for and log it with the
 * matching volume when debug logging is on. The getters and setters read and write the same three
 * fields.
 */
using UnityEngine;

/// <summary>
/// Plays the menu and game music, sound effects and ambiences, and holds their volumes.
/// </summary>
public class SoundManager : MonoSingleton<SoundManager>
{
    private float m_SoundVolume = 1f;
    private float m_MusicVolume = 1f;
    private float m_AmbianceVolume = 1f;

    public EMusics? CurrentMusic { get; private set; }

    public ESFXs? LastSound { get; private set; }

    /// <summary>
    /// The ambiance volume is not read from the saved settings here, so it stays at 1 until
    /// SetAmbianceVolume changes it.
    /// </summary>
    protected override void Init()
    {
        if (MonoSingleton<IglooSaveGameManager>.IsInstantiated && MonoSingleton<IglooSaveGameManager>.Instance.DataSettings != null)
        {
            m_MusicVolume = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MusicVolume;
            m_SoundVolume = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_SFXVolume;
        }
    }

    /// <summary>
    /// Plays aSound once, from aEmitter when given.
    /// </summary>
    public void PlaySound(ESFXs aSound, GameObject aEmitter = null)
    {
        LastSound = aSound;
        if (ApplicationManager.useDebugLog)
            Debug.Log("SoundManager::PlaySound " + aSound + " volume " + m_SoundVolume);
    }

    public void PlayMenuMusic()
    {
        PlayMusic(EMusics.Main);
    }

    public void PlayInGameMusic()
    {
        PlayMusic(EMusics.Game);
    }

    private void PlayMusic(EMusics aMusic)
    {
        // CurrentMusic starts null, so the first request always gets through. Asking again for the
        // music already current returns here without logging or changing state.
        if (CurrentMusic == aMusic)
        {
            return;
        }
        CurrentMusic = aMusic;
        if (ApplicationManager.useDebugLog)
            Debug.Log("SoundManager::PlayMusic " + aMusic + " volume " + m_MusicVolume);
    }

    public float GetSoundVolume()
    {
        return m_SoundVolume;
    }

    public void SetSoundVolume(float aVolume)
    {
        m_SoundVolume = aVolume;
    }

    public float GetMusicVolume()
    {
        return m_MusicVolume;
    }

    public void SetMusicVolume(float aVolume)
    {
        m_MusicVolume = aVolume;
    }

    public float GetAmbianceVolume()
    {
        return m_AmbianceVolume;
    }

    public void SetAmbianceVolume(float aVolume)
    {
        m_AmbianceVolume = aVolume;
    }
}
