using UnityEngine;

namespace allalor.screenmanager
{
	/// <summary>
	/// A camera that draws one screen: it renders the named layers and sits at the screen's layer
	/// depth.
	/// </summary>
	public class ScreenCamera : MonoBehaviour
	{
		public Camera m_Camera;

		public EScreenLayer Layer { get; private set; }

		public void SetScreenCameraLayerMask(params string[] aLayerNames)
		{
			if (m_Camera != null)
			{
				m_Camera.cullingMask = LayerMask.GetMask(aLayerNames);
			}
		}

		public void SetScreenLayer(EScreenLayer aLayer)
		{
			Layer = aLayer;
			if (m_Camera != null)
			{
				m_Camera.depth = (float)aLayer;
			}
		}
	}
}
