/*
 * Downloads player avatar images and caches them as sprites keyed by player id. Requests wait in
 * two queues: player records, filled by RequestAvatarByWWWId or by player-info events from the
 * server connection, and raw URLs returned by the REST avatar module. On each Update, when no
 * download is running and connectivity is present, the first entry of each queue becomes a URL, is
 * normalised by GetStandardAvatarUrl and is downloaded in the DownloadPlayerAvatar coroutine. That
 * coroutine stores the sprite, maps the player id to its image name, removes the id from both
 * queues and dispatches OnAvatarSpriteLoaded, and GetAvatarSpriteByWWWId reads the two maps back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using allalor;
using com.zenmerix.@async;
using com.zenmerix;
using allalor.screenmanager;
using RentaBex.Common.Plugin.Network;

public class AvatarSpriteManager : MonoSingleton<AvatarSpriteManager>
{
	#region Members Assign By Inspector
	public Sprite m_DefaultAvatarSprite = null;
	#endregion

	#region Members
	public static string m_DowAvatarsLocation = "http://www.legacy-avatars.example/images/avatars/{0}";
	public static string m_UploadedAvatarsLocation = "https://uploads.avatar-cdn.example/avatars/{0}";
	#endregion
	//Timer
	private double m_CurrentDate = 0f;
	//Collection Avatar
	private Dictionary<string, Sprite> m_AvatarSpriteByName = new Dictionary<string, Sprite>();
	/// <summary>
	/// The cache has two levels, id to image name and then name to sprite, so players who show the
	/// same built-in image share one sprite entry.
	/// </summary>
	private Dictionary<int, string> m_AvatarNameByWWWId = new Dictionary<int, string>();
	//Collection Request
	private Dictionary<int, com.zenmerix.Player> m_AvatarToRequest = new Dictionary<int, com.zenmerix.Player>();
	/// <summary>
	/// Ids whose URL came back from the REST lookup. An entry stays here until DownloadPlayerAvatar
	/// finishes for that id, whether or not a sprite was produced.
	/// </summary>
	private Dictionary<int, string> m_UrlAvatarByWWWId = new Dictionary<int, string>();
	//Player already download
	private List<int> m_PlayerHasNotFoundAvatarOnServerConnection = new List<int>();
	//Utility
	private bool m_IsBusy = false;

	#region Init and Dispose

	protected override void Init()
	{
		m_CurrentDate = System.DateTime.Now.TimeOfDay.TotalMinutes;
		// Subscribing here is what lets answers to AskPlayerInfoRequest reach m_AvatarToRequest.
		AsmodeeManager2.Instance.ConnectionManager._ServerConnection.PlayerInfoEvent += ServerConnection_OnPlayerInfoEvent;
		AsmodeeManager2.Instance.ConnectionManager._ServerConnection.LobbyPlayerInfoEvent += ServerConnection_OnLobbyPlayerInfoEvent;
	}

	#endregion

	#region Unity Life Cycle
	/// <summary>
	/// The busy flag is checked once per frame, so a single frame can still start one download from
	/// each queue.
	/// </summary>
	private void Update()
	{
		//at the moment, make one request per frame (performance reasons)
		if (m_IsBusy)
			return;
		//Request for the texture URL
		if (AsmodeeManager2.IsInitialized && AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
		{
			if (m_AvatarToRequest.Count > 0)
			{
				// Takes whichever entry the dictionary yields first and does not remove it, so the
				// entry stays queued until its download completes.
				var enumerator = m_AvatarToRequest.GetEnumerator();
				if (enumerator.MoveNext())
				{
					LoadAvatar(enumerator.Current.Value);
				}
			}

			if (m_UrlAvatarByWWWId.Count > 0)
			{
				var enumerator = m_UrlAvatarByWWWId.GetEnumerator();
				if (enumerator.MoveNext())
				{
					LoadAvatar(enumerator.Current.Key, enumerator.Current.Value);
				}
			}
		}
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// Returns null when the id was never loaded or its download produced no sprite.
	/// </summary>
	public Sprite GetAvatarSpriteByWWWId(int aWWWId)
	{
		if (m_AvatarNameByWWWId.ContainsKey(aWWWId))
		{
			var playerAvatarName = m_AvatarNameByWWWId[aWWWId];
			if (m_AvatarSpriteByName.ContainsKey(playerAvatarName))
			{
				return m_AvatarSpriteByName[playerAvatarName];
			}
		}
		return null;
	}

	/// <summary>
	/// Id 0 is ignored, and a cached sprite returns early unless aForceReload is set. Otherwise the
	/// player comes from one of three places: the GameInfo record queued directly, a server
	/// player-info request during boot whose answer arrives through
	/// ServerConnection_OnPlayerInfoEvent, or a REST URL lookup. The REST failure callback is null,
	/// so a failed lookup queues nothing.
	/// </summary>
	public void RequestAvatarByWWWId(int aWWWId, bool aForceReload)
	{
		if (aWWWId == 0)
			return;
		var sprite = GetAvatarSpriteByWWWId(aWWWId);
		//Case when we don't need to reload the Sprite
		if (sprite != null && aForceReload == false)
			return;
		//Case when we search the Sprite
		com.zenmerix.Player p = MonoSingleton<GameManager>.Instance.GameInfo.GetDowPlayerByWWWId(aWWWId);
		if (p != null)
		{
			// The indexer overwrites, so repeated requests keep one entry holding the latest
			// player record.
			m_AvatarToRequest[aWWWId] = p;
		}
		else
		{
			//if we are in Bootstraping phase, we must use AskPlayerInfoRequest because GameInfo dosen't loaded
			if (MonoSingleton<ApplicationManager>.Instance.IsAppBoot)
			{
				AsmodeeManager2.Instance.ConnectionManager._ServerConnection.AskPlayerInfoRequest(aWWWId);
			}
			else
			{
				RestAPIManager.AvatarRestAPIModule.GetAvatarURL(aWWWId,
				(url)=>
				{
					// If the id is already queued, the first URL is kept and later ones are
					// dropped.
					if (!m_UrlAvatarByWWWId.ContainsKey(aWWWId))
					{
						m_UrlAvatarByWWWId.Add(aWWWId, url);
					}
				}, null);
			}
		}
	}
	#endregion

	#region Private Methods
	void OnGetAvatarUrlSuccess(int aWWWId, string aUrlAvatar)
	{
		if (m_UrlAvatarByWWWId.ContainsKey(aWWWId) == false)
		{
			m_UrlAvatarByWWWId.Add(aWWWId, aUrlAvatar);
		}
	}
	void ServerConnection_OnPlayerInfoEvent(PlayerInfoRequest aRequest)
	{
		if (aRequest != null && aRequest.player != null)
		{
			// Keyed by player id, so a newer info event replaces any queued record for the same
			// player.
			m_AvatarToRequest[aRequest.player.w_w_w_id] = aRequest.player;
		}
	}
	void ServerConnection_OnLobbyPlayerInfoEvent(LobbyPlayerInfoRequest aRequest)
	{
		if (aRequest != null && aRequest.player != null)
		{
			m_AvatarToRequest[aRequest.player.w_w_w_id] = aRequest.player;
		}
	}

	/// <summary>
	/// Rewrites any of three legacy avatar prefixes to the built-in path on the upload host. Only
	/// the first matching prefix is replaced, and any other URL is returned unchanged.
	/// </summary>
	string GetStandardAvatarUrl(string aAvatarUrl)
	{
		if (aAvatarUrl.Contains("http://www.legacy-avatars.example/images/avatars/"))
		{
			aAvatarUrl = aAvatarUrl.Replace("http://www.legacy-avatars.example/images/avatars/", "https://uploads.avatar-cdn.example/builtin/");
		}
		else if (aAvatarUrl.Contains("https://ncdn0.legacy-avatars.example/images/avatars/"))
		{
			aAvatarUrl = aAvatarUrl.Replace("https://ncdn0.legacy-avatars.example/images/avatars/", "https://uploads.avatar-cdn.example/builtin/");
		}
		else if (aAvatarUrl.Contains("https://cdn.legacy-avatars.example/images/avatars/"))
		{
			aAvatarUrl = aAvatarUrl.Replace("https://cdn.legacy-avatars.example/images/avatars/", "https://uploads.avatar-cdn.example/builtin/");
		}
		return aAvatarUrl;
	}
	#endregion

	#region Coroutines
	/// <summary>
	/// The image source is picked in this order: a built-in image name formatted into
	/// m_DowAvatarsLocation (and rewritten later by GetStandardAvatarUrl), a full location URL that
	/// also serves as the cache name, or a positive numeric id. If none is set, the URL and name
	/// stay empty strings and are passed on as they are.
	/// </summary>
	void LoadAvatar(com.zenmerix.Player aPlayer)
	{
		if (aPlayer == null)
			return;

		string urlAvatar = string.Empty;
		string avatarName = string.Empty; 
		// if avatar is a built-in avatar (image != null)
		if (!string.IsNullOrEmpty(aPlayer.avatar.image))
		{
			urlAvatar = string.Format(m_DowAvatarsLocation, aPlayer.avatar.image);
			avatarName = aPlayer.avatar.image;
		}
		else
		{
			// if avatar is an uploaded avatr (location != null)
			if (!string.IsNullOrEmpty(aPlayer.avatar.location))
			{
				urlAvatar = aPlayer.avatar.location;
				avatarName = aPlayer.avatar.location;
			}
			else
			{
				if (aPlayer.avatar.id > 0)
				{
					urlAvatar = string.Format(m_UploadedAvatarsLocation, aPlayer.avatar.id);
					avatarName = aPlayer.avatar.id.ToString();
				}
			}
		}
		StartCoroutine(DownloadPlayerAvatar(GetStandardAvatarUrl(urlAvatar), avatarName, aPlayer.w_w_w_id));
	}

	/// <summary>
	/// The upload host's avatars and builtin prefixes are stripped to form the cache name, so a
	/// builtin URL yields the same bare image name as LoadAvatar(Player) and hits the same cache
	/// entry. URLs on other hosts use the whole URL as the name.
	/// </summary>
	void LoadAvatar(int aWWWId, string aUrlAvatar)
	{
		aUrlAvatar = GetStandardAvatarUrl(aUrlAvatar);
		string avatarName = aUrlAvatar;

		if (avatarName.Contains("uploads.avatar-cdn.example"))
		{
			avatarName = avatarName.Replace("https://uploads.avatar-cdn.example/avatars/", string.Empty);
			avatarName = avatarName.Replace("https://uploads.avatar-cdn.example/builtin/", string.Empty);
		}

		StartCoroutine(DownloadPlayerAvatar(aUrlAvatar, avatarName, aWWWId));
	}

	IEnumerator DownloadPlayerAvatar(string aUrl, string aImgName, int aWWWId)
	{
		// Set before the yield, so Update starts nothing new while this download waits.
		m_IsBusy = true;
		// Start a download of the given URL
		WWW www = new WWW(aUrl);
		// Wait for download to complete
		yield return www;
		Debug.Log("DownloadPlayerAvatar: " + aImgName + ", " + www.url);
		// Create Texture and add to the dictionary
		var tex = GetTextureFromWWW(aImgName, www);
		www.Dispose();
		//Impossible to load avatar
		if (tex == null || (tex.width <= 8 && tex.height <= 8))
		{
			if (ApplicationManager.useDebugLog) Debug.LogWarning("AvatarSpriteManager::DownloadPlayerAvatar tex == null || (tex.width <= 8 && tex.height <= 8)");
			m_PlayerHasNotFoundAvatarOnServerConnection.Add(aWWWId);
		}
		else
		{
			// Uses the full texture rect with the pivot at the bottom-left corner.
			var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
			m_AvatarNameByWWWId[aWWWId] = aImgName;
			m_AvatarSpriteByName[aImgName] = sprite;
		}

		// The id leaves both queues whatever the outcome, so a failed avatar is not retried until
		// it is requested again.
		if (m_AvatarToRequest.ContainsKey(aWWWId))
			m_AvatarToRequest.Remove(aWWWId);
		if (m_UrlAvatarByWWWId.ContainsKey(aWWWId))
			m_UrlAvatarByWWWId.Remove(aWWWId);

		// Cleared before the event is dispatched, so listeners can queue further requests right
		// away.
		m_IsBusy = false;
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnAvatarSpriteLoaded, aWWWId);
	}

	/// <summary>
	/// Returns null whenever WWW reports any error.
	/// </summary>
	private Texture2D GetTextureFromWWW(string aImage, WWW aWWW)
	{
		Texture2D tex = null;
		// Check for an error
		if (string.IsNullOrEmpty(aWWW.error))
		{
			tex = aWWW.texture;
		}
		return tex;
	}
	#endregion
}
