/*
 * Shows a countdown popup that its animation drives. Animation events call OnNumberDisplay to play
 * a sound for each number shown, and OnTimerCompleted runs the closure callback that SetInfos
 * stored from its config struct. SetInfos must therefore run before the timer ends for the
 * callback to fire.
 */
using allalor.screenmanager;
using System;
using UnityEngine;

public class CountdownPopup : BaseScreen
{
	/// <summary>
	/// Contient les informations nécessaires pour initialiser la popup
	/// </summary>
	public struct SCountdownPopupConfig
	{
		public Action mClosureCallback;
	}

	private SCountdownPopupConfig m_ScreenInfos;

	public override void SetInfos(object aInfos)
	{
		// Unboxes the config. Any other type throws InvalidCastException, and null throws
		// NullReferenceException.
		m_ScreenInfos = (SCountdownPopupConfig)aInfos;
	}

	public void OnTimerCompleted()
	{
		if (m_ScreenInfos.mClosureCallback != null)
		{
			m_ScreenInfos.mClosureCallback();
		}
	}

	#region SOUND MANAGEMENT
	public void OnNumberDisplay(object aAnimEvent)
	{
		// Steps THREE, TWO and ONE play the meeple sound, and any other step value plays the
		// validation sound. Both are skipped while the game state is loading or when no
		// SoundManager exists.
		if (((AnimationEvent)aAnimEvent).intParameter == (int)ECountDownStatus.THREE ||
			((AnimationEvent)aAnimEvent).intParameter == (int)ECountDownStatus.TWO ||
			((AnimationEvent)aAnimEvent).intParameter == (int)ECountDownStatus.ONE)
		{
			if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
				MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.MeeplePlaced);
		}
		else
		{
			if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
				MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Validation);
		}
	}
	#endregion
}
