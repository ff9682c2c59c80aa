/*
 * Displays one chat history entry (sender, local date and time, text, avatar) and keeps that entry
 * so messages can be compared for duplicates and sorted with admin messages first.
 */
using System;
using com.zenmerix.async;
using TMPro;
using UnityEngine;

public class ChatMessage : MonoBehaviour
{
    public TextMeshProUGUI m_NameText;
    public TextMeshProUGUI m_DateText;
    public TextMeshProUGUI m_MessageText;

    [SerializeField]
    private PlayerAvatar m_PlayerAvatar;
    private ChatHistoryEntry m_Entry;


    public void SetInfo(ChatHistoryEntry aChatEntry)
    {
        m_Entry = aChatEntry;
        m_NameText.text = aChatEntry.from;

        // The timestamp is milliseconds since the Unix epoch in UTC; adding the current local UTC
        // offset gives local time, e.g. timestamp 0 with an offset of +1h shows 01/01/1970 --
        // 01:00.
        TimeSpan timeSpan = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
        var epochTime = new DateTime(1970, 01, 01, 00, 00, 00, DateTimeKind.Utc);
        TimeSpan diffTimeSpan = TimeSpan.FromMilliseconds((double)aChatEntry.timestamp);

        var dateTime = epochTime.Add(diffTimeSpan + timeSpan);
        // Entries with player_id 0 count as admin messages and show no date.
        if (aChatEntry.player_id != 0)
        {
            m_DateText.text = dateTime.Day.ToString("00") + "/" + dateTime.Month.ToString("00") + "/" + dateTime.Year + " -- " + dateTime.Hour.ToString("00") + ":" + dateTime.Minute.ToString("00");
        }
        else
        {
            m_DateText.text = string.Empty;
        }

        m_MessageText.text = aChatEntry.text;

        m_PlayerAvatar.Reset();
        m_PlayerAvatar.InitAvatar(aChatEntry.player_id, false);
    }

    /// <summary>
    /// Field-by-field equality with the stored entry; false whenever either side has no entry.
    /// </summary>
    public bool IsEqual(ChatHistoryEntry aChatEntry)
    {
        if (m_Entry == null || aChatEntry == null)
            return false;
        
        return aChatEntry.timestamp == m_Entry.timestamp &&
               aChatEntry.from == m_Entry.from &&
               aChatEntry.player_id == m_Entry.player_id &&
               aChatEntry.text == m_Entry.text;
    }

    /// <summary>
    /// Sort comparer: a message without an entry sorts first, then admin messages, then others;
    /// within the same group the lower timestamp comes first.
    /// </summary>
    public int CompareChatOrder(ChatMessage aChatMessage)
    {
        if (m_Entry == null)
            return -1;
        
        if (aChatMessage.m_Entry == null)
            return 1;

        if (IsFromAdmin() && !aChatMessage.IsFromAdmin())
        {
            return -1;
        }
        else if (!IsFromAdmin() && aChatMessage.IsFromAdmin())
        {
            return 1;
        }
        
        return m_Entry.timestamp.CompareTo(aChatMessage.m_Entry.timestamp);
    }
    
    public bool IsFromAdmin()
    {
        return (m_Entry != null && m_Entry.player_id == 0);
    }
}
