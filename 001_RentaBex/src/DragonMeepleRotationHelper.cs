/*
 * Turns the dragon between two facings by setting a container's local Y rotation to 0 or 180
 * degrees, either at once or through a 0.25-second LeanTween ease. m_DragonFacingRight records the
 * target facing. A request for the facing already recorded only invokes the callback. The slot
 * overload works out the facing from the board offset between two slots and then defers to the
 * bool overload.
 */
using System;
using UnityEngine;

public class DragonMeepleRotationHelper : MonoBehaviour
{
    [SerializeField]
    private GameObject m_RotationContainer;

    private bool m_DragonFacingRight = true;

    public void RotateDragonToFace(MeepleSlot aCurrent, MeepleSlot aDestination, bool aAnimate = true, Action aOnRotationComplete = null)
    {
        // The offset is destination minus current. It comes from FastPoolUtil and is handed back
        // at the end of the method.
        BoardPosition diffPosition = FastPoolUtil.GetBoardPosition(aDestination.TileDataRef.Position.x - aCurrent.TileDataRef.Position.x,
                                                                   aDestination.TileDataRef.Position.y - aCurrent.TileDataRef.Position.y, false);

        if (diffPosition.x != 0)
        {
            // A negative x offset means face right. For example, current x 3 and destination x 2
            // give -1, which selects the 0-degree rotation.
            bool faceRight = diffPosition.x < 0;
            RotateDragonToFace(faceRight, aAnimate, aOnRotationComplete);
        }
        // En birdview la rotación en el eje Y es errónea, ya que en realidad se debe rotar en el eje Z
        else if (!MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView && diffPosition.y != 0)
        {
            // This branch runs only when x is unchanged and the view is not bird view. A negative
            // y offset is passed as aFaceRight, so it also selects 0 degrees.
            bool faceLeft = diffPosition.y < 0;
            RotateDragonToFace(faceLeft, aAnimate, aOnRotationComplete);
        }
        else if(aOnRotationComplete != null)
        {
            // When neither axis leads to a rotation, the callback still runs, so callers can
            // always chain on it.
            aOnRotationComplete();
        }

        // Every branch reaches this line, so the pooled position is always returned.
        FastPoolUtil.Put(diffPosition, false);
    }

    public void RotateDragonToFace(bool aFaceRight, bool aAnimate = true, Action aOnRotationComplete = null)
    {
        if (aFaceRight == m_DragonFacingRight)
        {
            if (aOnRotationComplete != null)
            {
                aOnRotationComplete();
            }

            return;
        }

        // The facing is recorded before any tween runs. A second call during the animation
        // therefore compares against the new target, not the angle currently shown.
        m_DragonFacingRight = aFaceRight;

        if (!aAnimate)
        {
            RotateDragonToFaceImmediate(m_DragonFacingRight);

            if (aOnRotationComplete != null)
            {
                aOnRotationComplete();
            }
        }
        else
        {
            const float ANIM_TIME = 0.25f;
            // The tween target is (0, angle, 0), so X and Z are driven to zero. The immediate path
            // keeps them instead. The callback runs only when the tween completes.
            LTDescr descr = LeanTween.rotateLocal(m_RotationContainer, new Vector3(0f, CalculateRotatation(aFaceRight), 0f), ANIM_TIME)
                .setEase(LeanTweenType.easeInOutQuad);
            if (aOnRotationComplete != null)
            {
                descr.setOnComplete(aOnRotationComplete);
            }
        }
        
    }

    private void RotateDragonToFaceImmediate(bool aFacingRight)
    {
        Vector3 newRotation = m_RotationContainer.transform.localRotation.eulerAngles;
        // Only Y is replaced; the existing X and Z Euler angles are kept.
        newRotation.y = CalculateRotatation(aFacingRight);
        m_RotationContainer.transform.localRotation = Quaternion.Euler(newRotation);
    }

    private static float CalculateRotatation(bool aFacingRight)
    {
        return aFacingRight ? 0f : 180f;
    }
}
