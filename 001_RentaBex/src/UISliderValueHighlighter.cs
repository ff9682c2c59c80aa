/*
 * Snaps a slider to the nearest of a set of threshold markers and shows each marker's on or off
 * visual according to the chosen threshold. Awake sorts the markers by value, keeps the threshold
 * subset, hooks the slider's change event and applies the starting value. Each change picks the
 * closest threshold, optionally writes its value back, and refreshes the visuals only when the
 * threshold index has changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISliderValueHighlighter : MonoBehaviour
{
	public enum HIGHLITGH_MODE
	{
		EQUAL,
		LESSER_OR_EQUAL
	}

	[Serializable]
	public class Marker
	{
		public float value;

		public RectTransform off;

		public RectTransform on;

		public HIGHLITGH_MODE highlightMode;

		public bool isThreshold = true;
	}

	public Slider slider;

	[SerializeField]
	private List<Marker> markers = new List<Marker>();

	public bool clampToThreshold = true;

	private List<Marker> _thresholds = new List<Marker>();

	/// <summary>
	/// Stays at -1 until a threshold is chosen, so the first valid pick always refreshes the
	/// visuals.
	/// </summary>
	private int _currentThresholdIndex = -1;

	public void Awake()
	{
		slider.onValueChanged.AddListener(OnValueChanged);
		markers.Sort((Marker x, Marker y) => x.value.CompareTo(y.value));
		_thresholds = markers.FindAll((Marker x) => x.isThreshold);
		OnValueChanged(slider.value);
	}

	public void OnValueChanged(float value)
	{
		int num = ComputeClosestThresholdIndex();
		if (num == -1)
		{
			return;
		}
		Marker marker = _thresholds[num];
		if (clampToThreshold)
		{
			slider.value = marker.value;
		}
		if (_currentThresholdIndex == num)
		{
			return;
		}
		_currentThresholdIndex = num;
		foreach (Marker marker2 in markers)
		{
			bool flag = false;
			switch (marker2.highlightMode)
			{
			case HIGHLITGH_MODE.EQUAL:
				flag = Mathf.Approximately(marker.value, marker2.value);
				break;
			case HIGHLITGH_MODE.LESSER_OR_EQUAL:
				// For example, with the threshold at 2, markers valued 1 and 2 light up but a
				// marker at 3 does not.
				flag = marker2.value + Mathf.Epsilon <= marker.value;
				break;
			}
			if (marker2.off != null)
			{
				marker2.off.gameObject.SetActive(!flag);
			}
			if (marker2.on != null)
			{
				marker2.on.gameObject.SetActive(flag);
			}
		}
	}

	/// <summary>
	/// Linear scan in which the strict comparison keeps the earlier, lower-valued threshold on
	/// ties. For example, thresholds 0, 5 and 10 with the slider at 6 give index 1. An empty list
	/// returns -1, which makes OnValueChanged do nothing.
	/// </summary>
	private int ComputeClosestThresholdIndex()
	{
		float num = float.MaxValue;
		int result = -1;
		int num2 = 0;
		foreach (Marker threshold in _thresholds)
		{
			float num3 = Mathf.Abs(threshold.value - slider.value);
			if (num3 < num)
			{
				num = num3;
				result = num2;
			}
			num2++;
		}
		return result;
	}

	public void SetToIndex(int index)
	{
		if (index >= 0 && index < _thresholds.Count)
		{
			slider.value = _thresholds[index].value;
		}
	}

	/// <summary>
	/// Re-evaluates from the current slider value first, so the index is current even before any
	/// change event. It returns -1 when there are no thresholds.
	/// </summary>
	public int GetIndex()
	{
		OnValueChanged(slider.value);
		return _currentThresholdIndex;
	}
}
