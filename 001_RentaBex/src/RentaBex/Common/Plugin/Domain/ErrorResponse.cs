namespace RentaBex.Common.Plugin.Domain
{
    /// <summary>The error body the account service answers with.</summary>
    [System.Serializable]
    public class ErrorResponse
    {
        public string error;
        public string error_description;
        public string error_code;
        public int status;
    }
}
