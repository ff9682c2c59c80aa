// Stand-in for the outside audio library's AudioController: a component with no sound device behind it.
using UnityEngine;

public class AudioController : MonoBehaviour
{
}
