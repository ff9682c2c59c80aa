/*
 * Shows a connection-quality indicator as a screen attached through the screen manager, polling
 * the quality every frame. Awake caches the child Animator and hides it. Update reads the
 * logged-in connection's quality, or treats a missing manager or a logged-out user as down, and
 * only when that value differs from the cached one does it reveal the animator and fire the
 * matching trigger. The cached quality starts at best, so while the quality stays best no trigger
 * fires and the indicator stays hidden.
 */
using allalor.screenmanager;
using UnityEngine;

public class ConnectivityDrawer : BaseScreen
{
	// ---------------------------------- ATTRIBUTES ---------------------------------- //

	private const string ANIM_TRIGGER_UP		= "Up";
	private const string ANIM_TRIGGER_HIGH	= "High";
	private const string ANIM_TRIGGER_MEDIUM= "Medium";
	private const string ANIM_TRIGGER_LOW		= "Low";
	private const string ANIM_TRIGGER_DOWN	= "Down";

	private Animator _animator;
	private ConnectivityManager.QUALITY _quality = ConnectivityManager.QUALITY.BEST;

	// ------------------------------- STATIC METHODS --------------------------------- //

    public static ConnectivityDrawer Show()
    {
        // Attached with no parent screen and no data; the as-cast yields null if the attached
        // screen is not a ConnectivityDrawer.
        ConnectivityDrawer drawer = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ConnectivityDrawer, EScreen.None, null, true) as ConnectivityDrawer;
        return drawer;
    }

	// ---------------------------- CALLBACKS / OVERRIDE ------------------------------ //

	protected override void Awake()
	{
		base.Awake();
		
		_animator = GetComponentInChildren<Animator>();
		// Kept hidden until Update first sees a quality change, which re-activates it before
		// setting a trigger.
		_animator.gameObject.SetActive(false);
	}
	
	protected override void Update()
	{
		base.Update();

		// Get current quality
		ConnectivityManager.QUALITY quality;
		// Short-circuit order means Instance is only read once IsInitialized is true.
		if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.IsLoggedIn)
		{
			quality = MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.Quality;
		}
		else
		{
			quality = ConnectivityManager.QUALITY.DOWN;
		}

		// Check change
		if ( quality == _quality )
		{
			return;
		}

		// Show when not alive
		if ( !_animator.gameObject.activeSelf )
		{
			_animator.gameObject.SetActive(true);
		}

		// Change signal value
		_quality = quality;
		// Each quality maps to one trigger, with BEST using the Up trigger; because of the early
		// return above, a trigger fires only on a change, never every frame.
		switch(_quality)
		{
            case ConnectivityManager.QUALITY.BEST:
                _animator.SetTrigger(ANIM_TRIGGER_UP);
                break;
            case ConnectivityManager.QUALITY.HIGH:
                _animator.SetTrigger(ANIM_TRIGGER_HIGH);
                break;
            case ConnectivityManager.QUALITY.MEDIUM:
                _animator.SetTrigger(ANIM_TRIGGER_MEDIUM);
                break;
            case ConnectivityManager.QUALITY.LOW:
                _animator.SetTrigger(ANIM_TRIGGER_LOW);
                break;
            case ConnectivityManager.QUALITY.DOWN:
                _animator.SetTrigger(ANIM_TRIGGER_DOWN);
                break;
			default:
				break;
		}
	}
}
