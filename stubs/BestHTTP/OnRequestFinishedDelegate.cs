// Stand-in for BestHTTP: the callback a request calls when it ends (response null on failure).
namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
