/*
 * Wraps one progress element's animator. It applies the saved animation speed whenever the element
 * is enabled, and exposes a current-glow bool plus inactive, active and disabled triggers that
 * HudDragonProgress fires as progress advances, resets or stalls.
 */
using UnityEngine;

public class HudDragonProgressElement : MonoBehaviour
{
	private const string FLOAT_ANIM_SPEED = "FloatAnimationSpeed";

	private const string BOOL_ANIM_CURRENT = "Bool_Current";
	private const string TRIGGER_ANIM_INACTIVE = "Trigger_Inactive";
	private const string TRIGGER_ANIM_ACTIVE = "Trigger_Active";
	private const string TRIGGER_ANIM_DISABLED = "Trigger_Disabled";

	[SerializeField]
	private Animator m_ElementAnimator;

	public void OnEnable()
	{
		m_ElementAnimator.SetFloat(FLOAT_ANIM_SPEED, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
	}

	public void SetCurrent(bool aCurrent)
	{
		m_ElementAnimator.SetBool(BOOL_ANIM_CURRENT, aCurrent);
	}

	public void TriggerInactive()
	{
		m_ElementAnimator.SetTrigger(TRIGGER_ANIM_INACTIVE);
	}

	public void TriggerActive()
	{
		m_ElementAnimator.SetTrigger(TRIGGER_ANIM_ACTIVE);
	}

	public void TriggerDisabled()
	{
		m_ElementAnimator.SetTrigger(TRIGGER_ANIM_DISABLED);
	}
}
