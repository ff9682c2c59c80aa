using UnityEngine;
using Epic.OnlineServices.UserData;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices;
using Epic.OnlineServices.Ecom;
using Epic;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.Packaging;
using Carcassonne.Gam;

/// <summary>
/// Empty component with no members.
/// </summary>
public class CarcaEpicChecker : MonoBehaviour
{
    
}
