/*
 * Keeps the client-side chat log for a game. Live messages and server history replies become
 * ChatHistoryEntry items in Messages, and each one is announced through OnMessageReceived. Entries
 * whose player_id equals ADMIN_PLAYER_ID are also kept in _adminMessages, so a history reload can
 * put them back ahead of the fresh history. The constructor attaches a handler to the server's
 * chat-blocked event and Dispose removes it, so each instance should be disposed when its chat is
 * no longer used.
 */
using System;
using System.Collections.Generic;
using com.zenmerix.async;

public class OnlineChat : IDisposable
{
    /// <summary>
    /// Sender id that marks a system message; LastTimestamp skips such entries.
    /// </summary>
    public const int ADMIN_PLAYER_ID = 0;

    public List<ChatHistoryEntry> Messages { get; private set; } = new List<ChatHistoryEntry>();

    /// <summary>
    /// Clear leaves this list alone. When ReceiveHistory is asked to keep admin messages, it copies
    /// them back into Messages ahead of the history entries.
    /// </summary>
    public List<ChatHistoryEntry> _adminMessages = new List<ChatHistoryEntry>();

    public Action<OnGameChatMessageData> OnMessageReceived;

    public OnlineChat()
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatBlockedEvent += ReceiveChatBlockedMessage;
    }

    public ChatHistoryEntry LastMessage { get { return Messages.Count > 0 ? Messages[Messages.Count - 1] : null; } }

    public void Dispose()
    {
        // Each link is checked so Dispose does not throw when the singleton or its connection is
        // already gone.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatBlockedEvent -= ReceiveChatBlockedMessage;
        }
    }

    public void Clear()
    {
        Messages.Clear();
    }

    public void ReceiveMessage(ClientChatRequest aRequest)
    {
        ChatHistoryEntry entry = new ChatHistoryEntry();
        entry.from = aRequest.sender.name;
        entry.text = aRequest.text;
        entry.player_id = aRequest.sender.w_w_w_id;
        // Milliseconds since the Unix epoch, read from the local clock; one second past the epoch
        // gives 1000.
        entry.timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;

        Messages.Add(entry);

        if (entry.player_id == ADMIN_PLAYER_ID)
        {
            _adminMessages.Add(entry);
        }

        // A live message counts as both the last of its batch and new, so both flags are true.
        OnMessageReceived.SafeInvoke(new OnGameChatMessageData(entry, true, true));
    }

    public void ReceiveHistory(ClientChatHistoryRequest aRequest, bool keepAdminMessages)
    {
        // This must run before the clear below, because it reads the newest non-admin timestamp
        // from the current Messages.
        long lastTimestamp = LastTimestamp();

        Messages.Clear();

        if (keepAdminMessages == false)
        {
            _adminMessages.Clear();
        }
        else
        {
            // Kept admin entries go in first and raise no event here. History entries are never
            // added to _adminMessages, whatever their player_id.
            Messages.AddRange(_adminMessages);
        }

        for (int i = 0; i < aRequest.entry.Count; i++)
        {
            ChatHistoryEntry entry = aRequest.entry[i];

            // Example: if the newest non-admin message held was at 250, history entries at 200 and
            // 300 are reported with isNew false and true. An empty history raises no event at all.
            bool isNew = lastTimestamp < entry.timestamp;
            bool isLast = i == aRequest.entry.Count - 1;

            Messages.Add(entry);

            OnMessageReceived.SafeInvoke(new OnGameChatMessageData(entry, isLast, isNew));
        }
    }

    private void ReceiveChatBlockedMessage(ClientChatBlockedRequest aRequest)
    {
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null
            && aRequest.sender.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
        {
            GenericPopup.Show(
            content: "CARC_ERROR_CHAT_BANNED_SWEAR",
            aContentSection: ELocalizationSection.Error_msg,
            title: "CARC_ERROR_DATA_CRUSH_TITLE_WARNING",
            aTitleSection: ELocalizationSection.Error_msg,
            buttons: GenericPopup.EPopupButtons.Ok,
            onClose: null);
        }
    }

    private long LastTimestamp()
    {
        long timestamp = 0;

        foreach (ChatHistoryEntry entry in Messages)
        {
            // System message
            if (entry.player_id == ADMIN_PLAYER_ID)
            {
                continue;
            }

            if (entry.timestamp <= timestamp)
            {
                continue;
            }

            timestamp = entry.timestamp;
        }

        return timestamp;
    }

    public class OnGameChatMessageData
    {
        public ChatHistoryEntry entry;
        public bool isLast;
        public bool isNew;

        public OnGameChatMessageData(ChatHistoryEntry entry, bool isLast, bool isNew)
        {
            this.entry = entry;
            this.isLast = isLast;
            this.isNew = isNew;
        }
    }
}
