using UnityEngine;

/// <summary>
/// Gives a pooled object back to the game's pool after a delay (see Init).
/// </summary>
public class AutoReturnToPool : MonoBehaviour
{
    private float m_TimeLeft = -1f;

    public void Init(float aDelay)
    {
        m_TimeLeft = aDelay;
    }

    private void Update()
    {
        if (m_TimeLeft < 0f)
        {
            return;
        }
        m_TimeLeft -= Time.deltaTime;
        if (m_TimeLeft > 0f)
        {
            return;
        }
        m_TimeLeft = -1f;
        if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.PoolCreatorGame != null)
        {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
