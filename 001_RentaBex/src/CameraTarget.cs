/*
 * Drives a board-game camera rig by moving this transform, which the gameplay and meeple
 * CameraControllers follow through m_CamParam, and by mapping a 0..1 zoom value onto either a
 * perspective offset or an orthographic size in bird view. Start keeps one camera pair according
 * to the graphics quality setting, destroys the other pair, and subscribes to InputManager finger
 * events. Finger drags, the momentum applied in LateUpdate, the mouse wheel and the arrow keys
 * move or zoom the camera directly. Scripted moves and zooms go through a QueueAction: the
 * StartAuto methods enqueue wait, move and zoom steps, and each step stores the queue's ended
 * callback. The per-frame updates in Update fire that callback through the TriggerOn...Done
 * methods when the step finishes or is refused, and all positions are clamped to limits that
 * SetLimit only widens.
 */
using UnityEngine;
using System;
using allalor.carcassonne.input;

public class CameraTarget : MonoBehaviour
{
	/// <summary>
	/// Has no initializer, so unless it is set elsewhere it is 0, the closest zoom that SetZoom can
	/// map (0 gives m_MinDistance, 1 gives m_MaxDistance).
	/// </summary>
	public static float ZOOM_MIN;

	public static float ZOOM_MAX = 1f;

	public static float ZOOM_AVERAGE = 0.5f;

	public const int WAIT_FRAME = 3;

	/// <summary>
	/// A drag counts as a real move once the target is this far, in world units, from where the
	/// touch began; UpdateMove compares against the same 0.4 value.
	/// </summary>
	private const float CAM_MOVE_MIN_THRESHOLD = 0.4f;

	/// <summary>
	/// Ended callback handed in by the QueueAction for the current move step; it is nulled after
	/// firing so it fires only once.
	/// </summary>
	private Action AutoMoveQueueCallback;

	private Action AutoMoveCallback;

	/// <summary>
	/// Keeps EnableUserInput from subscribing the finger handlers a second time.
	/// </summary>
	private bool m_InputEnabled;

	private Action AutoZoomQueueCallback;

	private Action AutoZoomCallback;

	private Action WaitIngQueueCallback;

	public bool m_CanUseKeyboard;

	[Header("Auto move")]
	public float m_AutoMoveCoolDownDuration;

	public float m_AutoMoveDuration;

	public AnimationCurve m_AutoMoveCurve;

	public float m_AutoMoveDurationFast;

	public AnimationCurve m_AutoMoveCurveFast;

	/// <summary>
	/// When set, StartAutoMoveFast queues nothing on non-mobile platforms.
	/// </summary>
	public bool m_AutoMoveFastOnlyMobile;

	[Header("Auto zoom")]
	[SerializeField]
	private float m_AutoZoomDuration;

	[SerializeField]
	private AnimationCurve m_AutoZoomCurve;

	[SerializeField]
	private float m_AutoZoomDurationFast;

	[SerializeField]
	private AnimationCurve m_AutoZoomCurveFast;

	[Header("PC")]
	[SerializeField]
	private Vector3 m_MaxDistancePC;

	[SerializeField]
	private Vector3 m_MinDistancePC;

	[SerializeField]
	private float m_ZoomSpeedPC;

	[SerializeField]
	private float m_MaxDistancePC_BirdView;

	[SerializeField]
	private float m_MinDistancePC_BirdView;

	[SerializeField]
	private float m_ZoomSpeedPC_BirdView;

	[Header("Mobile")]
	[SerializeField]
	private Vector3 m_MaxMobileDistance;

	[SerializeField]
	private Vector3 m_MinMobileDistance;

	[SerializeField]
	private float m_ZoomSpeedDevice;

	[SerializeField]
	private float m_MaxDistanceMobile_BirdView;

	[SerializeField]
	private float m_MinDistanceMobile_BirdView;

	[SerializeField]
	private float m_ZoomSpeedMobile_BirdView;

	[SerializeField]
	private bool m_UseMobileDistance;

	[Header("other settings")]
	public CameraController m_CameraHighQuality;

	public CameraController m_MeepleCameraHighQuality;

	public CameraController m_CameraLowQuality;

	public CameraController m_MeepleCameraLowQuality;

	public CamFollowTarget m_CamParam;

	public Vector3 m_LastBoardTouchPos;

	public Vector3 m_MaxDistanceFunctionalTest;

	/// <summary>
	/// The names do not match the axes as SetPos uses them: Right is the lower x bound, Left the
	/// upper x bound, Top the lower z bound and Down the upper z bound, giving a default box of
	/// -2..2 on x and z.
	/// </summary>
	public float m_MoveLimitTop = -2f;

	public float m_MoveLimitDown = 2f;

	public float m_MoveLimitLeft = 2f;

	public float m_MoveLimitRight = -2f;

	public float m_MoveLimitOffset = 1f;

	public float m_Damping = 6f;

	[SerializeField]
	private Vector3 m_MaxDistance;

	[SerializeField]
	private float m_MaxDistance_BirdView;

	[SerializeField]
	private Vector3 m_MinDistance;

	[SerializeField]
	private float m_MinDistance_BirdView;

	private float m_ZoomSpeed;

	private float m_ZoomSpeed_BirdView;

	private Vector3 m_Velocity;

	private Vector3 m_Direction;

	private CameraController m_CameraController;

	private CameraController m_MeepleCameraController;

	private float m_CurZoom;

	private float m_OldZoom;

	private bool m_WasZooming;

	private bool m_WasMoving;

	private Vector3 m_AutoMoveStartPos;

	private Vector3 m_AutoMoveEndPos;

	private float m_AutoZoomStart;

	private float m_AutoZoomEnd;

	private float m_AutoMoveTotalDuration;

	private float m_AutoZoomTotalDuration;

	private float m_AutoMoveTime;

	private float m_AutoZoomTime;

	private float m_NoAutoMoveTime;

	private bool m_CameraMoved;

	private Vector3 m_StartMoveCamPos;

	private bool m_Waiting;

	private int m_NbFrameWait;

	private bool m_IsInBirdView;

	private bool m_CameraInputIsLocked;

	private QueueAction m_QueuActions;

	private int m_NBRefOnUpEvent;

	private int m_NBRefOnDownEvent;

	private int m_NBRefOnMoveEvent;

	public event Action OnAutoMoveDone;

	/// <summary>
	/// Fires the queue's callback first, then the OnAutoMoveDone event, then the caller's callback.
	/// Both stored callbacks are nulled so a second trigger does not repeat them, but the event
	/// fires on every call.
	/// </summary>
	public void TriggerOnAutoMoveDone()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("CameraTarget::TriggerOnAutoMoveDone--------------------------------------------");
		}
		AutoMoveQueueCallback.SafeInvoke();
		AutoMoveQueueCallback = null;
		this.OnAutoMoveDone.SafeInvoke();
		AutoMoveCallback.SafeInvoke();
		AutoMoveCallback = null;
	}

	/// <summary>
	/// Both callbacks are invoked before either is nulled, unlike the move version, which clears
	/// each one right after it fires.
	/// </summary>
	public void TriggerOnAutoZoomDone()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("CameraTarget::TriggerOnAutoZoomDone--------------------------------------------");
		}
		AutoZoomQueueCallback.SafeInvoke();
		AutoZoomCallback.SafeInvoke();
		AutoZoomCallback = null;
		AutoZoomQueueCallback = null;
	}

	public void TriggerOnWaitingDone()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("CameraTarget::TriggerOnWaitingDone");
		}
		WaitIngQueueCallback.SafeInvoke();
		WaitIngQueueCallback = null;
	}

	public Camera CameraGamePlay => m_CameraController.CurCamera;

	public Camera MeepleCameraGamePlay => m_MeepleCameraController.CurCamera;

	public bool IsBirdView => m_IsInBirdView;

	public bool CameraInputIsLocked => m_CameraInputIsLocked;

	private void Start()
	{
		MonoSingleton<GameManager>.Instance.CamTarget = this;
		// Only the pair matching the saved quality survives; the other pair's objects are
		// destroyed.
		if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Quality == GraphicsData.Quality.HIGH)
		{
			Destroy(m_CameraLowQuality.gameObject);
			Destroy(m_MeepleCameraLowQuality.gameObject);
			m_CameraHighQuality.gameObject.SetActive(value: true);
			m_MeepleCameraHighQuality.gameObject.SetActive(value: true);
			m_CameraController = m_CameraHighQuality;
			m_MeepleCameraController = m_MeepleCameraHighQuality;
			SetActiveAmbientParticleSystem(aActive: true);
		}
		else
		{
			Destroy(m_CameraHighQuality.gameObject);
			Destroy(m_MeepleCameraHighQuality.gameObject);
			m_CameraLowQuality.gameObject.SetActive(value: true);
			m_MeepleCameraLowQuality.gameObject.SetActive(value: true);
			m_CameraController = m_CameraLowQuality;
			m_MeepleCameraController = m_MeepleCameraLowQuality;
			SetActiveAmbientParticleSystem(aActive: false);
		}
		// Any quality at or above MEDIUM switches the ambient particles back on after the else
		// branch turned them off.
		if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Quality >= GraphicsData.Quality.MEDIUM)
		{
			SetActiveAmbientParticleSystem(aActive: true);
		}
		// Must run before the offset below, because it loads the platform's m_MinDistance.
		SetCamera();
		// -1 marks both tweens idle, so the first updates do not interpolate.
		m_AutoMoveTime = -1f;
		m_AutoZoomTime = -1f;
		m_CamParam.m_Pos.m_Offset = m_MinDistance;
		m_CameraController.FollowTarget(m_CamParam, CAM_PRIORITY.LOW);
		m_MeepleCameraController.FollowTarget(m_CamParam, CAM_PRIORITY.LOW);
		m_QueuActions = new QueueAction();
		EnableUserInput();
		// Under unit tests the camera starts fully zoomed out (1); otherwise it starts halfway
		// (0.5).
		if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
		{
			SetZoom(ZOOM_MAX, aOverrideOldZoom: true);
		}
		else
		{
			SetZoom(ZOOM_AVERAGE, aOverrideOldZoom: true);
		}
	}

	/// <summary>
	/// Toggles bird view rather than setting it. Entering flattens the z offset and points both
	/// cameras straight down; leaving calls SetCamera, which restores perspective and reloads the
	/// distances. The final SetZoom reapplies the current zoom to whichever parameter the new mode
	/// uses, e.g. zoom 0.5 in bird view sets orthographicSize halfway between the bird-view min and
	/// max.
	/// </summary>
	public void SetBirdView()
	{
		m_IsInBirdView = !m_IsInBirdView;
		m_CameraController.m_IsInBirdView = m_IsInBirdView;
		m_MeepleCameraController.m_IsInBirdView = m_IsInBirdView;
		MonoSingleton<IglooSaveGameManager>.Instance.SaveCameraSetting(m_IsInBirdView);
		if (m_IsInBirdView)
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.not_applicable, AmplitudeScreen.InGame, AmplitudeNavAction.open_bird_view);
			m_CamParam.m_Pos.m_Offset.z = 0f;
			m_CameraController.transform.localEulerAngles = new Vector3(90f, -180f, 315f);
			m_MeepleCameraController.transform.localEulerAngles = new Vector3(90f, -180f, 315f);
		}
		else
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.not_applicable, AmplitudeScreen.InGame, AmplitudeNavAction.close_bird_view);
			SetCamera();
		}
		m_CameraController.CurCamera.orthographic = m_IsInBirdView;
		m_MeepleCameraController.CurCamera.orthographic = m_IsInBirdView;
		m_CameraController.EnterOriFollowTarget();
		m_MeepleCameraController.EnterOriFollowTarget();
		SetZoom(m_CurZoom, aOverrideOldZoom: true);
		MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBirdViewClick, m_IsInBirdView);
	}

	/// <summary>
	/// The mobile branch sets both zoom speeds; Windows player and editor set the PC speeds. On
	/// other platforms the speeds stay at whatever they held. The Windows editor keeps the
	/// serialized m_UseMobileDistance.
	/// </summary>
	public void SetCamera()
	{
		m_CameraController.CurCamera.orthographic = false;
		m_MeepleCameraController.CurCamera.orthographic = false;
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			m_UseMobileDistance = true;
			m_ZoomSpeed = m_ZoomSpeedDevice;
			m_ZoomSpeed_BirdView = m_ZoomSpeedMobile_BirdView;
		}
		else if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			m_UseMobileDistance = false;
		}
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
		{
			m_ZoomSpeed = m_ZoomSpeedPC;
			m_ZoomSpeed_BirdView = m_ZoomSpeedPC_BirdView;
		}
		if (m_UseMobileDistance)
		{
			m_MaxDistance = m_MaxMobileDistance;
			m_MinDistance = m_MinMobileDistance;
			m_MaxDistance_BirdView = m_MaxDistanceMobile_BirdView;
			m_MinDistance_BirdView = m_MinDistanceMobile_BirdView;
		}
		else
		{
			m_MaxDistance = m_MaxDistancePC;
			m_MinDistance = m_MinDistancePC;
			m_MaxDistance_BirdView = m_MaxDistancePC_BirdView;
			m_MinDistance_BirdView = m_MinDistancePC_BirdView;
		}
	}

	private void OnDestroy()
	{
		if (m_QueuActions != null)
		{
			m_QueuActions.Dispose();
			m_QueuActions = null;
		}
		DisableUserInput();
		// The shared reference is cleared only if it still points at this object, so a newer
		// camera target that has already registered is kept.
		if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.CamTarget.gameObject == base.gameObject)
		{
			MonoSingleton<GameManager>.Instance.CamTarget = null;
		}
	}

	private void Update()
	{
		// Queued steps are run before the wait and tween updates, so a step started this frame is
		// advanced in the same frame.
		m_QueuActions.UpdateQueue();
		UpdateWaiting();
		UpdateAutoMove();
		UpdateAutoZoom();
		// Wheel, zoom-key and arrow-key input below is read only on the Windows player and editor.
		if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.WindowsEditor)
		{
			return;
		}
		if (MonoSingleton<InputManager>.Instance.InputIsLocked)
		{
			return;
		}
		// Inverted so that scrolling up gives a negative value, which lowers the zoom toward 0
		// (closer); zoom keys replace the wheel value.
		float num = Input.GetAxis("Mouse ScrollWheel") * -1f;
		if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Equals))
		{
			num = -1f * Time.deltaTime;
		}
		else if (Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.Minus))
		{
			num = 1f * Time.deltaTime;
		}
		if (num != 0f)
		{
			// A manual zoom stops any auto-zoom tween; UpdateAutoZoom then fires its pending
			// callbacks on the next frame.
			m_AutoZoomTime = -1f;
			UpdateZoom(num);
		}
		if (m_CanUseKeyboard)
		{
			UpdateKeyboardControl();
		}
	}

	public void LateUpdate()
	{
		// While the button is held there is no momentum. Example: m_Damping 6 at 60 fps gives a
		// factor of 0.1, so each frame keeps 90% of the velocity; Lerp clamps the factor at 1, so
		// a frame of 1/6 s or longer stops it outright.
		if (!Input.GetMouseButton(0))
		{
			// Once the mouse button is released the last drag velocity keeps being applied here
			// every frame, decaying towards zero at a rate set by m_Damping per second.
			m_Velocity = Vector3.Lerp(m_Velocity, Vector3.zero, m_Damping * Time.deltaTime);
			SetPos(base.transform.position + m_Velocity);
		}
	}

	/// <summary>
	/// Only the finger handlers check this flag; wheel and keyboard input in Update check
	/// InputManager's own lock instead.
	/// </summary>
	public void LockCameraInput(bool lockInput)
	{
		m_CameraInputIsLocked = lockInput;
	}

	public void DisableUserInput()
	{
		// Does nothing if InputManager no longer exists, in which case m_InputEnabled stays true.
		if (m_InputEnabled && MonoSingleton<InputManager>.IsInstantiated && MonoSingleton<InputManager>.IsInstantiated)
		{
			m_InputEnabled = false;
			for (int i = 0; i < m_NBRefOnUpEvent; i++)
			{
				MonoSingleton<InputManager>.Instance.OnUp -= OnFingerUp;
			}
			for (int j = 0; j < m_NBRefOnDownEvent; j++)
			{
				MonoSingleton<InputManager>.Instance.OnDown -= OnFingerDown;
			}
			for (int k = 0; k < m_NBRefOnMoveEvent; k++)
			{
				MonoSingleton<InputManager>.Instance.OnMove -= OnFingerMove;
			}
			m_NBRefOnUpEvent = 0;
			m_NBRefOnDownEvent = 0;
			m_NBRefOnMoveEvent = 0;
		}
	}

	public void EnableUserInput()
	{
		if (!m_InputEnabled && MonoSingleton<InputManager>.IsInstantiated && MonoSingleton<InputManager>.IsInstantiated)
		{
			MonoSingleton<InputManager>.Instance.OnUp += OnFingerUp;
			m_NBRefOnUpEvent++;
			MonoSingleton<InputManager>.Instance.OnDown += OnFingerDown;
			m_NBRefOnDownEvent++;
			MonoSingleton<InputManager>.Instance.OnMove += OnFingerMove;
			m_NBRefOnMoveEvent++;
			m_InputEnabled = true;
		}
	}

	/// <summary>
	/// Ignores touches over GUI. Setting m_AutoMoveTime to -1 aborts a running auto move, so
	/// UpdateAutoMove fires its callbacks on the next frame.
	/// </summary>
	private void OnFingerDown(TouchInfo aTouch)
	{
		if (!CameraInputIsLocked && !aTouch.m_IsOverGUI)
		{
			m_CameraMoved = false;
			m_StartMoveCamPos = base.transform.position;
			m_AutoMoveTime = -1f;
			m_LastBoardTouchPos = GetTouchBoardPosition(aTouch.m_ScreenPosCur);
			m_WasMoving = true;
		}
	}

	private void OnFingerUp(TouchInfo aTouch)
	{
		if (!CameraInputIsLocked && !aTouch.m_IsOverGUI)
		{
			m_WasMoving = false;
			// The cooldown applies only if the drag moved the target past the 0.4 threshold; a
			// simple tap clears it.
			m_NoAutoMoveTime = (m_CameraMoved ? m_AutoMoveCoolDownDuration : 0f);
		}
	}

	/// <summary>
	/// Moving the target by (old hit - new hit) keeps the grabbed board point under the finger.
	/// </summary>
	private void OnFingerMove(TouchInfo aTouch)
	{
		if (!aTouch.m_IsOverGUI && !m_CameraInputIsLocked)
		{
			Vector3 touchBoardPosition = GetTouchBoardPosition(aTouch.m_ScreenPosCur);
			m_Velocity = m_LastBoardTouchPos - touchBoardPosition;
			// This sum equals the previous m_LastBoardTouchPos. After the target shifts by
			// m_Velocity, the same screen point lies over that board point again, so the anchor
			// stays fixed for the whole drag. Example: old hit (0,0,0), new hit (1,0,0), velocity
			// (-1,0,0), anchor stays (0,0,0).
			m_LastBoardTouchPos = touchBoardPosition + m_Velocity;
			UpdateMove();
		}
	}

	/// <summary>
	/// Casts from Camera.main, up to 1000 units, against the "Board" layer only. A miss returns
	/// Vector3.zero, which callers then treat as the hit point.
	/// </summary>
	private Vector3 GetTouchBoardPosition(Vector3 aScreenPoint)
	{
		Ray ray = Camera.main.ScreenPointToRay(aScreenPoint);
		if (Physics.Raycast(ray, out var hitInfo, 1000f, 1 << LayerMask.NameToLayer("Board")))
		{
			return hitInfo.point;
		}
		return Vector3.zero;
	}

	private void QueueAutoZoom(object aArg, Action aEndedCallback)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("CameraTarget::QueueAutoZoom");
		}
		// The layout {float zoom, Action callback} matches the arrays built in StartAutoZoomMove.
		object[] array = (object[])aArg;
		AutoZoom((float)array[0], (Action)array[1], aEndedCallback);
	}

	/// <summary>
	/// Callbacks are stored first so that a refused start can still fire them through
	/// TriggerOnAutoZoomDone. Duration blends the normal and fast values by
	/// NormalizedAnimationSpeed, e.g. 1.0 s and 0.4 s at speed 0.5 give 0.7 s. Under unit tests the
	/// duration is 0, so the tween ends on its first update.
	/// </summary>
	private void AutoZoom(float aToZoom, Action aAutoZoomCallback, Action aEndedCallback)
	{
		if (ApplicationManager.useDebugLog)
		{
			if (aEndedCallback == null)
			{
				Debug.LogWarning(Time.frameCount + "aEndedCallback need to be exist for QueueAction");
			}
			if (aAutoZoomCallback != null)
			{
				Debug.LogWarning(Time.frameCount + "Auto zoom callback was not null when overriting it.");
			}
		}
		AutoZoomQueueCallback = aEndedCallback;
		AutoZoomCallback = aAutoZoomCallback;
		if (m_WasZooming || m_WasMoving)
		{
			TriggerOnAutoZoomDone();
			if (ApplicationManager.useDebugLog)
			{
				Debug.LogWarning(Time.frameCount + "CameraTarget::AutoZoom not start");
			}
			return;
		}
		m_AutoZoomStart = m_CurZoom;
		m_AutoZoomEnd = aToZoom;
		if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
		{
			m_AutoZoomTotalDuration = 0f;
		}
		else
		{
			m_AutoZoomTotalDuration = Mathf.Lerp(m_AutoZoomDuration, m_AutoZoomDurationFast, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.NormalizedAnimationSpeed);
		}
		m_AutoZoomTime = 0f;
	}

	private void UpdateZoom(float aScroll)
	{
		if (aScroll != 0f)
		{
			float num = ((!m_IsInBirdView) ? m_ZoomSpeed : m_ZoomSpeed_BirdView);
			SetZoom(m_CurZoom + aScroll * num * Time.deltaTime);
		}
	}

	/// <summary>
	/// Clamps to 0..1 before use, e.g. 0.25 with offsets (0,5,-5) to (0,15,-15) gives (0,7.5,-7.5).
	/// Bird view changes only the orthographic sizes and leaves m_CamParam untouched. Ambiance
	/// volume follows the zoom value.
	/// </summary>
	private void SetZoom(float aZoom, bool aOverrideOldZoom = true)
	{
		m_CurZoom = Mathf.Clamp01(aZoom);
		if (m_IsInBirdView)
		{
			m_CameraController.CurCamera.orthographicSize = Mathf.Lerp(m_MinDistance_BirdView, m_MaxDistance_BirdView, m_CurZoom);
			m_MeepleCameraController.CurCamera.orthographicSize = Mathf.Lerp(m_MinDistance_BirdView, m_MaxDistance_BirdView, m_CurZoom);
		}
		else
		{
			m_CamParam.m_Pos.m_Offset = Vector3.Lerp(m_MinDistance, m_MaxDistance, m_CurZoom);
		}
		if (MonoSingleton<SoundManager>.IsInstantiated)
		{
			MonoSingleton<SoundManager>.Instance.SetAmbianceVolume(m_CurZoom);
		}
		if (aOverrideOldZoom)
		{
			m_OldZoom = m_CurZoom;
		}
	}

	/// <summary>
	/// When idle, this method fires any callbacks still stored, which is how refused, cancelled and
	/// interrupted zooms complete their queue step. A finished tween sets t to 1 and the time to
	/// -1, so its callbacks fire on the following frame. UseFullAnimation picks the curve, while
	/// the duration was already blended in AutoZoom.
	/// </summary>
	private void UpdateAutoZoom()
	{
		if (m_AutoZoomTime < 0f)
		{
			if (AutoZoomCallback != null || AutoZoomQueueCallback != null)
			{
				TriggerOnAutoZoomDone();
			}
			return;
		}
		m_AutoZoomTime += Time.deltaTime;
		float t = m_AutoZoomTime / m_AutoZoomTotalDuration;
		if (m_AutoZoomTime > m_AutoZoomTotalDuration)
		{
			t = 1f;
			m_AutoZoomTime = -1f;
		}
		if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation)
		{
			m_CurZoom = Mathf.Lerp(m_AutoZoomStart, m_AutoZoomEnd, m_AutoZoomCurve.Evaluate(t));
		}
		else
		{
			m_CurZoom = Mathf.Lerp(m_AutoZoomStart, m_AutoZoomEnd, m_AutoZoomCurveFast.Evaluate(t));
		}
		SetZoom(m_CurZoom, aOverrideOldZoom: false);
	}

	/// <summary>
	/// Only enqueues the move; it starts when the queue reaches it.
	/// </summary>
	public void StartAutoMove(Vector3 aToPos, Action aAutoMoveCallback = null)
	{
		object[] aArg = new object[3] { false, aToPos, aAutoMoveCallback };
		m_QueuActions.AddAction(QueueAutoMove, aArg);
	}

	public void StartAutoMoveFast(Vector3 aToPos, Action aAutoMoveCallback = null)
	{
		// If the flag is set and the platform is not mobile, both the request and its callback are
		// dropped.
		if (!m_AutoMoveFastOnlyMobile || (m_AutoMoveFastOnlyMobile && Application.isMobilePlatform))
		{
			object[] aArg = new object[3] { true, aToPos, aAutoMoveCallback };
			m_QueuActions.AddAction(QueueAutoMove, aArg);
		}
	}

	private void QueueAutoMove(object aArg, Action aEndedCallback)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("CameraTarget::QueueAutoMove");
		}
		object[] array = (object[])aArg;
		// The layout {bool fast, Vector3 target, Action callback} matches the arrays built by the
		// StartAuto methods.
		AutoMove((bool)array[0], (Vector3)array[1], (Action)array[2], aEndedCallback);
	}

	private void AutoMove(bool aFastMove, Vector3 aToPos, Action aAutoMoveCallback, Action aEndedCallback)
	{
		if (ApplicationManager.useDebugLog && aEndedCallback == null)
		{
			Debug.LogWarning(Time.frameCount + "aEndedCallback need to be exist for QueueAction");
		}
		AutoMoveQueueCallback = aEndedCallback;
		AutoMoveCallback = aAutoMoveCallback;
		// A refusal also zeroes the cooldown, so only one request is swallowed by it.
		if (m_WasZooming || m_WasMoving || m_NoAutoMoveTime > 0f)
		{
			TriggerOnAutoMoveDone();
			m_NoAutoMoveTime = 0f;
			if (ApplicationManager.useDebugLog)
			{
				Debug.LogWarning(Time.frameCount + "CameraTarget::AutoMove not start");
			}
			return;
		}
		m_AutoMoveStartPos = base.transform.position;
		// The target keeps the current height; only x and z come from aToPos.
		m_AutoMoveEndPos = new Vector3(aToPos.x, base.transform.position.y, aToPos.z);
		if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
		{
			m_AutoMoveTotalDuration = 0f;
		}
		else if (Vector3.SqrMagnitude(m_AutoMoveStartPos - m_AutoMoveEndPos) < 0.01f)
		{
			m_AutoMoveTotalDuration = 0.1f;
		}
		else
		{
			m_AutoMoveTotalDuration = Mathf.Lerp(m_AutoMoveDuration, m_AutoMoveDurationFast, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.NormalizedAnimationSpeed);
			if (aFastMove)
			{
				m_AutoMoveTotalDuration *= 0.5f;
			}
		}
		m_AutoMoveTime = 0f;
		// Clearing velocity stops the drag momentum in LateUpdate from fighting the tween.
		m_Velocity = Vector3.zero;
	}

	/// <summary>
	/// Only widens the box. Example: offset 1 and aPos.x -5 move the lower x bound to -6; a
	/// coordinate of exactly 0 changes nothing on that axis.
	/// </summary>
	public void SetLimit(Vector3 aPos)
	{
		if (aPos.x < 0f && m_MoveLimitRight > aPos.x - m_MoveLimitOffset)
		{
			m_MoveLimitRight = aPos.x - m_MoveLimitOffset;
		}
		if (aPos.x > 0f && m_MoveLimitLeft < aPos.x + m_MoveLimitOffset)
		{
			m_MoveLimitLeft = aPos.x + m_MoveLimitOffset;
		}
		if (aPos.z < 0f && m_MoveLimitTop > aPos.z - m_MoveLimitOffset)
		{
			m_MoveLimitTop = aPos.z - m_MoveLimitOffset;
		}
		if (aPos.z > 0f && m_MoveLimitDown < aPos.z + m_MoveLimitOffset)
		{
			m_MoveLimitDown = aPos.z + m_MoveLimitOffset;
		}
	}

	public void SetPos(Vector3 aPos)
	{
		// Height is forced to 0 whatever aPos.y is.
		base.transform.position = new Vector3(Mathf.Clamp(aPos.x, m_MoveLimitRight, m_MoveLimitLeft), 0f, Mathf.Clamp(aPos.z, m_MoveLimitTop, m_MoveLimitDown));
	}

	private void UpdateMove()
	{
		SetPos(base.transform.position + m_Velocity);
		// m_CameraMoved latches true and is reset only by the next finger down.
		if (Vector3.Distance(m_StartMoveCamPos, base.transform.position) > 0.4f)
		{
			m_CameraMoved = true;
		}
	}

	private void UpdateAutoMove()
	{
		// Counts down every frame, even into negative values.
		m_NoAutoMoveTime -= Time.deltaTime;
		if (m_AutoMoveTime < 0f)
		{
			if (AutoMoveQueueCallback != null || AutoMoveCallback != null)
			{
				TriggerOnAutoMoveDone();
			}
			return;
		}
		m_AutoMoveTime += Time.deltaTime;
		float t = Mathf.Clamp01(m_AutoMoveTime / m_AutoMoveTotalDuration);
		if (m_AutoMoveTime > m_AutoMoveTotalDuration)
		{
			t = 1f;
			m_AutoMoveTime = -1f;
		}
		// Unlike the zoom, the move blends the normal and fast curves by NormalizedAnimationSpeed
		// instead of choosing one.
		float t2 = Mathf.Lerp(m_AutoMoveCurve.Evaluate(t), m_AutoMoveCurveFast.Evaluate(t), MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.NormalizedAnimationSpeed);
		Vector3 aPos = Vector3.Lerp(m_AutoMoveStartPos, m_AutoMoveEndPos, t2);
		SetPos(aPos);
	}

	/// <summary>
	/// In normal view each arrow moves along one axis, e.g. Up gives z -1. In bird view each arrow
	/// moves along a diagonal, e.g. Up gives (-1,0,-1). The result is normalized and scaled to 0.1
	/// units per frame, so Up+Left in normal view gives about (0.071,0,-0.071); opposite keys
	/// cancel to zero and nothing moves.
	/// </summary>
	private void UpdateKeyboardControl()
	{
		if (!(!Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)))
		{
			float num = 0f;
			float num2 = 0f;
			if (!IsBirdView)
			{
				num += (float)(Input.GetKey(KeyCode.UpArrow) ? (-1) : 0);
				num += (float)(Input.GetKey(KeyCode.DownArrow) ? 1 : 0);
				num2 += (float)(Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
				num2 += (float)(Input.GetKey(KeyCode.RightArrow) ? (-1) : 0);
			}
			else
			{
				if (Input.GetKey(KeyCode.UpArrow))
				{
					num += -1f;
					num2 += -1f;
				}
				if (Input.GetKey(KeyCode.DownArrow))
				{
					num += 1f;
					num2 += 1f;
				}
				if (Input.GetKey(KeyCode.LeftArrow))
				{
					num += -1f;
					num2 += 1f;
				}
				if (Input.GetKey(KeyCode.RightArrow))
				{
					num += 1f;
					num2 += -1f;
				}
			}
			m_Velocity = new Vector3(num2, 0f, num);
			m_Velocity.Normalize();
			m_Velocity *= 0.1f;
			UpdateMove();
		}
	}

	/// <summary>
	/// True when the current zoom differs from m_OldZoom by more than 0.01, e.g. after a zoom-in
	/// tween that left m_OldZoom untouched.
	/// </summary>
	public bool IsAutoZoomed()
	{
		return Mathf.Abs(m_OldZoom - m_CurZoom) > 0.01f;
	}

	/// <summary>
	/// Clears the drag cooldown so the queued move is not refused. Three frames are waited first.
	/// Zooming in moves and then zooms to ZOOM_MIN, and the current zoom is saved unless it is
	/// already at the minimum. Zooming out restores m_OldZoom first and then moves. The caller's
	/// callback is attached to the last step, and unit tests force ZOOM_MAX.
	/// </summary>
	public void StartAutoZoomMove(Vector3 aToPos, Action aCallback = null, bool aIsZoomIn = true)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("CameraTarget::StartAutoZoomMove To:" + aToPos.ToString() + "--------------------------------------------");
		}
		m_NoAutoMoveTime = 0f;
		float num = 0f;
		if (aIsZoomIn)
		{
			if (m_CurZoom != ZOOM_MIN)
			{
				m_OldZoom = m_CurZoom;
			}
			num = ZOOM_MIN;
		}
		else
		{
			num = m_OldZoom;
		}
		num = (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted ? ZOOM_MAX : num);
		m_QueuActions.AddAction(QueueWait, 3);
		if (aIsZoomIn)
		{
			object[] aArg = new object[3] { true, aToPos, null };
			m_QueuActions.AddAction(QueueAutoMove, aArg);
			aArg = new object[2] { num, aCallback };
			m_QueuActions.AddAction(QueueAutoZoom, aArg);
		}
		else
		{
			object[] aArg = new object[2] { num, null };
			m_QueuActions.AddAction(QueueAutoZoom, aArg);
			aArg = new object[3] { true, aToPos, aCallback };
			m_QueuActions.AddAction(QueueAutoMove, aArg);
		}
	}

	/// <summary>
	/// Only the zoom tween is stopped, so a running move continues. Even with aFireCallback false,
	/// callbacks stored by a started zoom still fire on the next frame through UpdateAutoZoom.
	/// </summary>
	public void CancelAutoZoomMove(bool aFireCallback)
	{
		m_QueuActions.CleanActions();
		m_NoAutoMoveTime = -1f;
		m_AutoZoomTime = -1f;
		if (aFireCallback)
		{
			TriggerOnAutoMoveDone();
			TriggerOnAutoZoomDone();
		}
	}

	private void QueueWait(object nbFrame, Action aEndedCallback)
	{
		if (MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog && Debug.isDebugBuild)
		{
			Debug.Log(Time.frameCount + "CameraTarget:QueueWait " + (int)nbFrame);
		}
		m_NbFrameWait = (int)nbFrame;
		WaitIngQueueCallback = aEndedCallback;
		m_Waiting = true;
	}

	/// <summary>
	/// Example: with 3 frames the counter goes 3, 2, 1, 0 on successive updates, and the callback
	/// fires on the fourth update.
	/// </summary>
	private void UpdateWaiting()
	{
		if (!m_Waiting)
		{
			return;
		}
		if (m_NbFrameWait <= 0)
		{
			TriggerOnWaitingDone();
			m_NbFrameWait = 0;
			m_Waiting = false;
		}
		else
		{
			m_NbFrameWait--;
		}
	}

	private void SetActiveAmbientParticleSystem(bool aActive)
	{
		// Skips the call when no game exists yet.
		if (!(MonoSingleton<GameManager>.Instance.Game == null))
		{
			MonoSingleton<GameManager>.Instance.Game.SetAmbientParticulsSystem(aActive);
		}
	}
}
