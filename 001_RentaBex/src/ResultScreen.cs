using System;
using System.Collections;
using allalor.screenmanager;
using UnityEngine;

/// <summary>
/// First screen of the end of a game: the final scores, shown for a while before the victory or
/// tie screen.
/// </summary>
public class ResultScreen : BaseScreen
{
    public float m_DisplayDuration = 3f;

    public bool IsDone { get; private set; }

    /// <summary>
    /// Shows the results, waits m_DisplayDuration, then calls aOnComplete.
    /// </summary>
    public IEnumerator Initialize(Action aOnComplete)
    {
        IsDone = false;
        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.ResultScreenWinner);
        }
        yield return new WaitForSeconds(m_DisplayDuration);
        IsDone = true;
        if (aOnComplete != null)
        {
            aOnComplete();
        }
    }

    public void OnSkipClick()
    {
        MonoSingleton<GameManager>.Instance.Game.SkipGameResult();
    }
}
