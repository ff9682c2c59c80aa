/*
 * Component destroys its own GameObject as soon as it wakes.
 */
using UnityEngine;

public class FirebaseManager : MonoBehaviour
{
    void Awake()
    {
        Destroy(this.gameObject);
    }
}
