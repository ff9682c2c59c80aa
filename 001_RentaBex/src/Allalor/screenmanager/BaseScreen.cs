using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace allalor.screenmanager
{
	/// <summary>
	/// Base of every screen and popup the ScreenManager attaches. A screen knows its id, its layer,
	/// the screen it came from, and moves on with ShowScreenAndCloseCurrent or
	/// ShowLastScreenAndCloseCurrent.
	/// </summary>
	public class BaseScreen : MonoBehaviour, IBaseScreen
	{
		public EScreenLayer m_Layer = EScreenLayer.Main;

		protected EScreen m_LastScreen = EScreen.None;

		private readonly List<ScreenCamera> m_ScreenCameras = new List<ScreenCamera>();
		private bool m_InputsLocked;
		private bool m_IsClosed;

		/// <summary>
		/// Raised once, when the screen is removed.
		/// </summary>
		public event Action<ScreenResponse> Closed;

		/// <summary>
		/// The id this screen was attached with.
		/// </summary>
		public EScreen Screen { get; set; }

		public List<ScreenCamera> ScreenCameras
		{
			get { return m_ScreenCameras; }
		}

		public bool InputsLocked
		{
			get { return m_InputsLocked; }
		}

		#region Unity API

		protected virtual void Awake()
		{
			GetComponentsInChildren<ScreenCamera>(true, m_ScreenCameras);
			OnAwake();
			SetCameraLayers();
			RegisterEvents();
		}

		protected virtual void OnAwake()
		{
		}

		protected virtual void Update()
		{
		}

		protected virtual void OnDestroy()
		{
			UnregisterEvents();
			RaiseClosed(EScreenResponse.Close);
			if (ScreenManager.IsInstantiated)
			{
				ScreenManager.Instance.ForgetScreen(this);
			}
		}

		#endregion

		#region Setup

		public virtual void SetInfos(object aInfos)
		{
		}

		/// <summary>
		/// Remembers the screen to come back to; EScreen.None means there is none.
		/// </summary>
		public void SetLastScreen(EScreen aLastScreen)
		{
			m_LastScreen = aLastScreen;
		}

		protected virtual void RegisterEvents()
		{
		}

		protected virtual void UnregisterEvents()
		{
		}

		protected virtual void SetCameraLayers()
		{
			foreach (ScreenCamera vCamera in m_ScreenCameras)
			{
				vCamera.SetScreenLayer(m_Layer);
			}
		}

		/// <summary>
		/// Legacy hooks of an older screen flow; the ScreenManager does not call them (SetInfos and
		/// Closed replace them).
		/// </summary>
		protected virtual void OnScreenAttached(object aParameters = null)
		{
		}

		protected virtual void OnScreenDetached(object aParameters = null)
		{
		}

		internal void NotifyDetached()
		{
			RaiseClosed(EScreenResponse.Close);
		}

		#endregion

		#region Inputs

		public void LockInputs()
		{
			m_InputsLocked = true;
		}

		public void UnlockInputs()
		{
			m_InputsLocked = false;
		}

		/// <summary>
		/// Runs aAction unless inputs are locked, and leaves them locked: the screen normally goes
		/// away; a handler that stays must call UnlockInputs.
		/// </summary>
		public void OnSecureClick(Action aAction)
		{
			if (m_InputsLocked)
			{
				return;
			}
			LockInputs();
			if (aAction != null)
			{
				aAction();
			}
		}

		/// <summary>
		/// Coming back to the program (from a store page opened by a click) releases the inputs that
		/// click locked.
		/// </summary>
		protected virtual void OnApplicationFocus(bool aHasFocus)
		{
			if (aHasFocus)
			{
				UnlockInputs();
			}
		}

		public virtual void LostConnection(EErrorAsmodee error)
		{
			if (ApplicationManager.useDebugLog)
				Debug.Log(GetType().Name + "::LostConnection " + error);
			UnlockInputs();
		}

		#endregion

		#region Navigation

		public EScreen GetLastScreen()
		{
			return m_LastScreen;
		}

		public bool CanComeBackToLastScreen()
		{
			return m_LastScreen != EScreen.None;
		}

		/// <summary>
		/// Attaches aScreen and removes this one. With aKeepBack the new screen can come back here.
		/// </summary>
		public BaseScreen ShowScreenAndCloseCurrent(EScreen aScreen, bool aKeepBack = false, object aInfos = null, bool aIsAdditive = true)
		{
			return ShowScreenAndCloseCurrent(aScreen, aKeepBack ? Screen : EScreen.None, aInfos, aIsAdditive);
		}

		public BaseScreen ShowScreenAndCloseCurrent(EScreen aScreen, EScreen aLastScreen, object aInfos = null, bool aIsAdditive = true)
		{
			BaseScreen vScreen = ScreenManager.Instance.AttachScreen(aScreen, aLastScreen, aInfos, aIsAdditive);
			Close();
			return vScreen;
		}

		/// <summary>
		/// Goes back to the screen this one came from.
		/// </summary>
		public BaseScreen ShowLastScreenAndCloseCurrent(object aInfos = null)
		{
			BaseScreen vScreen = null;
			if (CanComeBackToLastScreen())
			{
				// A last screen still attached (under this one) is shown again, not stacked a second time, and
				// takes inputs again; one attached again goes back where it went when it was removed.
				vScreen = ScreenManager.Instance.GetScreen(m_LastScreen);
				if (vScreen == null)
				{
					vScreen = ScreenManager.Instance.AttachScreen(m_LastScreen, ScreenManager.Instance.GetRemovedLastScreen(m_LastScreen), aInfos, true);
				}
				else
				{
					vScreen.UnlockInputs();
				}
			}
			Close();
			return vScreen;
		}

		public void Close()
		{
			if (ScreenManager.IsInstantiated)
			{
				ScreenManager.Instance.RemoveScreen(this);
			}
		}

		/// <summary>
		/// Runs CleanScreen on the next frame, once the screens attached in this frame exist.
		/// </summary>
		public void Wait_CleanScreen()
		{
			StartCoroutine(Wait_CleanScreenCoroutine());
		}

		private IEnumerator Wait_CleanScreenCoroutine()
		{
			yield return null;
			CleanScreen();
		}

		protected virtual void CleanScreen()
		{
		}

		#endregion

		#region Cameras

		public void EnableScreenCameras()
		{
			SetScreenCamerasEnabled(true);
		}

		public void DisableScreenCameras()
		{
			SetScreenCamerasEnabled(false);
		}

		private void SetScreenCamerasEnabled(bool aEnabled)
		{
			foreach (ScreenCamera vCamera in m_ScreenCameras)
			{
				vCamera.enabled = aEnabled;
			}
		}

		#endregion

		private void RaiseClosed(EScreenResponse aResponse)
		{
			if (m_IsClosed)
			{
				return;
			}
			m_IsClosed = true;
			if (Closed != null)
			{
				Closed(new ScreenResponse(this, aResponse));
			}
		}
	}
}
