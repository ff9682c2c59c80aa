using UnityEngine;

public class NativeReviewRequest
{
    public static void RequestReview()
    {
		#if UNITY_IOS && !ANDROID 
        UnityEngine.iOS.Device.RequestStoreReview();
		#endif
    }
}
