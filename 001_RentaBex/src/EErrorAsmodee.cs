/*
 * Error codes numbered explicitly, with Undefined at -1 so that 0 is a real error.
 */
using UnityEngine;


public enum EErrorAsmodee
{
    Undefined = -1,
    RestAPI_ConnectionToPublicFailed = 0,
    RestAPI_UserConnectionFailed = 1,
    GameServer_ConnectionFailed = 2,
    Connectivity_NoConnection = 3,
    NoConnectivity = 4,
    NotLoggedIn = 5
}
