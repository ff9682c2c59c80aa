/*
 * Base for end-of-game winner screens that fade in and stay until the player releases input or a
 * timeout passes, then fade out and call the caller's close callback. ShowScreen subscribes to
 * input release, plays the entry sound and starts the fade-in. The timeout starts only once the
 * fade-in completes, and only if closing has not already begun. Closing unsubscribes, stops the
 * timeout and fades out. Subclasses fill in the content in Initialize.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using allalor.carcassonne.input;
using allalor.screenmanager;

public abstract class WinnerScreen : BaseScreen
{
    #region Inspector
    [SerializeField]
    protected ESFXs m_SFXOnAwake;

    [SerializeField]
    protected Sprite m_IcoAiEasy;

    [SerializeField]
    protected Sprite m_IcoAiMedium;

    [SerializeField]
    protected Sprite m_IcoAiHard;

    [SerializeField]
    protected Sprite m_IcoAiExpert;

    public CanvasGroup CanvasGroup;
    #endregion

    /// <summary>
    /// A fade lasts 1 s; the screen stays for 10 s, or 10/3 s (about 3.33 s) during a unit test
    /// run.
    /// </summary>
    private const float FADE_ANIM_TIME = 1;
    private const float COROUTINE_LIFE_TIME = 10;

    private Action OnCloseScreenCallback;
    private Coroutine LifetimeCoroutine = null;
    /// <summary>
    /// Set once closing starts, so a fade-in that finishes afterwards does not start the timeout.
    /// </summary>
    private bool m_IsClosing = false;

    public abstract void Initialize(List<CarcPlayer> aWinners);

    protected override void Awake()
    {
        base.Awake();
        // Starts transparent so the fade-in in ShowScreen begins from hidden.
        CanvasGroup.alpha = 0;
    }
    
    public void ShowScreen(Action aOnCloseScreenCallback)
    {
        OnCloseScreenCallback = aOnCloseScreenCallback;
        m_IsClosing = false;

        MonoSingleton<InputManager>.Instance.OnUp += OnInputUpHandler;

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(m_SFXOnAwake);
        }

        FadeInOrOut(true, () =>
        {
            if (!m_IsClosing)
            {
                LifetimeCoroutine = StartCoroutine(StartScreenLifetimeTimeoutCoroutine());
            }
        });
    }

    private System.Collections.IEnumerator StartScreenLifetimeTimeoutCoroutine()
    {
        if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
        {
            yield return new WaitForSeconds(COROUTINE_LIFE_TIME / 3);
        }
        else
        {
            yield return new WaitForSeconds(COROUTINE_LIFE_TIME);
        }
        LifetimeCoroutine = null;
        // The timeout closes the screen the same way an input release does, passing no touch info.
        OnInputUpHandler(null);
    }

    private void OnInputUpHandler(TouchInfo aTouchInfo)
    {
        MonoSingleton<InputManager>.Instance.OnUp -= OnInputUpHandler;
        m_IsClosing = true;
        if (LifetimeCoroutine != null)
        {
            StopCoroutine(LifetimeCoroutine);
            LifetimeCoroutine = null;
        }
        FadeInOrOut(false, OnCloseScreenCallback);
    }

    public void FadeInOrOut(bool fadeIn, Action aCallback = null)
    {
        // Tweens from the current alpha, so a fade started partway through another continues from
        // where it is; the callback runs when the tween completes.
        LeanTween.value(gameObject, CanvasGroup.alpha, fadeIn ? 1 : 0, FADE_ANIM_TIME)
            .setOnUpdateParam(CanvasGroup)
            .setOnUpdate((Action<float, object>)
                ((float val, object obj) =>
                {
                    (obj as CanvasGroup).alpha = val;
                }), null)
            .setOnComplete(() =>
            {
                if (aCallback != null)
                {
                    aCallback();
                }
            });
    }
}
