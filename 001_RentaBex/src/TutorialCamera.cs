/*
 * Copies the main camera's position and rotation onto this object every frame.
 */
using UnityEngine;

public class TutorialCamera : MonoBehaviour
{
	private void Update()
	{
		base.transform.position = Camera.main.transform.position;
		base.transform.rotation = Camera.main.transform.rotation;
	}
}
