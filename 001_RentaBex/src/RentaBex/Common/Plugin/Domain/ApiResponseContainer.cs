namespace RentaBex.Common.Plugin.Domain
{
    /// <summary>An account service answer: {"data": ...}.</summary>
    [System.Serializable]
    public class ApiResponseContainer
    {
        public ApiResponse data = new ApiResponse();
    }
}
