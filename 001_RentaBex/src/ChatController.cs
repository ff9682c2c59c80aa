/*
 * Shows a scrollable chat feed for either the lobby or an in-game chat, chosen by m_IsInGameChat,
 * and sends what the player types to the matching online workflow. Each time the component is
 * enabled, the stored history is replayed into the scroll content, and live messages arrive
 * through global events. Every message is shown by a pooled entry object, and OnDisable hands
 * those objects back to the pool. After each insertion, the view snaps to the bottom only if the
 * reader was already within about one message of it, so a player who has scrolled up to read older
 * messages is left where they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.zenmerix.async;
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatController : MonoBehaviour
{
    /// <summary>
    /// Selects the source and target of messages: the in-game chat when true, the lobby chat when
    /// false.
    /// </summary>
    public bool m_IsInGameChat;

    public ScrollRect m_Scroll;
    public Scrollbar m_ScrollBar;
    public GameObject m_MessageObj;
    public TextMeshProUGUI m_ChatTex;
    public TMP_InputField m_ChatInput;
    public Button m_SendBtn;
    /// <summary>
    /// Height of the visible scroll viewport, cached once in Awake and used to estimate how many
    /// messages fit on screen.
    /// </summary>
    private float m_ScrollHeight;
    /// <summary>
    /// Scrollbar value from the end of the last frame, written in LateUpdate, so the value-changed
    /// handler can see where the view was before new content moved it.
    /// </summary>
    private float m_previousScrollPosition;
    /// <summary>
    /// Set when an entry is inserted and cleared once the snap-to-bottom check has run, so ordinary
    /// user scrolling never triggers a snap.
    /// </summary>
    private bool m_MessageWasJustAdded;

    public void Awake()
    {
        if (m_Scroll != null)
        {
            m_ScrollHeight = m_Scroll.GetComponent<RectTransform>().sizeDelta.y;
        }
    }

    public void OnEnable()
    {
        StartCoroutine(InitChat());
    }

    public void OnDisable()
    {
        // The pool lives on GameManager, so the cleanup is skipped when that singleton no longer
        // exists, for example during teardown.
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            while (m_Scroll.content.transform.childCount > 0)
            {
                GameObject child = m_Scroll.content.transform.GetChild(0).gameObject;
                // Detaching the child lowers childCount, which is what lets the while loop move on
                // to the next child and end.
                child.transform.SetParent(null);
                MonoSingleton<GameManager>.Instance.PoolCreatorMenu.ReturnObject(child);
            }
        }
    }

    /** MonoBeaviour implementation */

    private void Start()
    {
        // The subscriptions are made in Start and removed only in OnDestroy, so events still
        // arrive while the object is disabled, and AddMessage itself checks activeSelf before
        // creating entries.
        MonoSingleton<GenericEventManager>.Instance.AddListener<OnlineChat.OnGameChatMessageData>(EGlobalEvent.OnLobbyChatMessage, AddMessageInLobby);
        MonoSingleton<GenericEventManager>.Instance.AddListener<OnlineChat.OnGameChatMessageData>(EGlobalEvent.OnGameChatMessage, AddMessageInGame);
    }

    private void OnDestroy()
    {
        // Returns the pooled entries before the listeners are removed, the same cleanup as when
        // the object is disabled.
        OnDisable();

        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<OnlineChat.OnGameChatMessageData>(EGlobalEvent.OnLobbyChatMessage, AddMessageInLobby);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<OnlineChat.OnGameChatMessageData>(EGlobalEvent.OnGameChatMessage, AddMessageInGame);
        }
    }

    private void Update()
    {
        if (m_SendBtn == null)
        {
            Debug.LogError("ChatController::Update Send Button not set in inspector");
            return;
        }

        // The button is enabled only while the input holds text, and the Enter shortcut below is
        // honoured only in that case.
        m_SendBtn.interactable = m_ChatInput.text != string.Empty;
        if (m_SendBtn.interactable)
        {
            // Either Return key sends on key release, through the same path as a button click.
            if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                OnSendChatClick();
                MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Click, null);
            }
        }
    }

    private void LateUpdate()
    {
        m_previousScrollPosition = m_ScrollBar.value;
    }

    IEnumerator InitChat()
    {
        // Waits one frame end so the layout is built before the first entries are added.
        yield return new WaitForEndOfFrame();

        int maxPerFrame = 10;

        // Iterates over a copy because the coroutine yields partway through, and the source list
        // may grow while it is suspended.
        foreach (ChatHistoryEntry message in new List<ChatHistoryEntry>(GetChatMessages()))
        {
            AddMessage(message);
            m_Scroll.verticalNormalizedPosition = 0;

            // Adds at most ten entries per frame; for example, 25 stored messages are added in
            // batches of 10, 10 and 5 across three frames.
            maxPerFrame--;
            if (maxPerFrame <= 0)
            {
                yield return new WaitForEndOfFrame();
                maxPerFrame = 10;
            }
        }

        yield return new WaitForEndOfFrame();
        // Zero is the bottom of a vertical ScrollRect, so after the final layout pass the newest
        // message is in view.
        m_Scroll.verticalNormalizedPosition = 0;

        // On non-mobile platforms with a started game, the input field gets focus after half a
        // second so the player can type at once.
        if (!Application.isMobilePlatform && MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.Game.GameStarted)
        {
            yield return new WaitForSeconds(0.5f);
            m_ChatInput.ActivateInputField();
        }
    }

    public void OnScrollBarValueChanged()
    {
        if (!m_MessageWasJustAdded)
        {
            return;
        }

        // Uses the position saved before the content grew: if it was within one message's share of
        // the scroll range from the bottom, the view is pinned to the bottom again.
        if (m_previousScrollPosition < GetAverageNormalizedScrollPerElement())
        {
            m_ScrollBar.value = 0;
            m_Scroll.verticalNormalizedPosition = 0;
            m_previousScrollPosition = 0;
        }

        m_MessageWasJustAdded = false;
    }

    public void OnSendChatClick()
    {
        // Trims the displayed text, and whitespace-only input is not sent.
        m_ChatTex.text = m_ChatTex.text.Trim();
        if (m_ChatTex.text == string.Empty)
        {
            return;
        }
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
        AmplitudeNavAction.chat_send_message, AmplitudeOtherAction.not_applicable
        );
        SendChatMessage(m_ChatTex.text);
        // Both the text display and the input field are cleared so the next message starts empty.
        m_ChatTex.text = string.Empty;
        m_ChatInput.text = string.Empty;
    }

    /**  Private methods */
    void AddMessageInGame(OnlineChat.OnGameChatMessageData aEntry)
    {
        // In-game chat accepts only entries flagged as new, while the lobby handler below accepts
        // any non-null entry; duplicates are filtered later in AddMessage.
        if (m_IsInGameChat && aEntry.entry != null && aEntry.isNew)
            AddMessage(aEntry.entry);
    }

    void AddMessageInLobby(OnlineChat.OnGameChatMessageData aEntry)
    {
        if (!m_IsInGameChat && aEntry.entry != null)
            AddMessage(aEntry.entry);
    }

    private IEnumerator DoWaitAndPositionScroll()
    {
        // Waits two frames and then forces a canvas update so the content size includes the newly
        // added entry before the scroll math runs.
        yield return null;
        yield return null;
        Canvas.ForceUpdateCanvases();

        // Same snap rule as OnScrollBarValueChanged, but based on the current position after
        // layout has run.
        if (m_Scroll.verticalNormalizedPosition < GetAverageNormalizedScrollPerElement())
        {
            m_ScrollBar.value = 0;
            m_Scroll.verticalNormalizedPosition = 0;
            m_previousScrollPosition = 0;
        }
        m_MessageWasJustAdded = false;
    }

    private void AddMessage(ChatHistoryEntry aEntry)
    {
        if (aEntry == null)
        {
            return;
        }

        // Drops the entry if an equal message is already shown, which makes replaying history over
        // existing entries harmless.
        foreach (Transform child in m_Scroll.content.transform)
        {
            var lObj = child.GetComponent<ChatMessage>();
            if (lObj.IsEqual(aEntry))
            {
                return;
            }
        }

        if (gameObject.activeSelf)
        {
            var lObject = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.EChatEntry);
            lObject.transform.SetParent(m_Scroll.content);
            // Scale and local position are reset after reparenting so the pooled object fits the
            // content layout whatever state it was in before.
            lObject.transform.localScale = Vector3.one;
            lObject.transform.localPosition = Vector3.zero;

            var messageBox = lObject.GetComponent<ChatMessage>();
            messageBox.SetInfo(aEntry);
            m_MessageWasJustAdded = true;

            List<ChatMessage> LofChatMessages = new List<ChatMessage>();
            foreach (Transform child in m_Scroll.content.transform)
            {
                var lObj = child.GetComponent<ChatMessage>();
                LofChatMessages.Add(lObj);
            }

            // Every shown message is sorted by CompareChatOrder, then moved to the end in that
            // order, which rebuilds the sibling order of the whole list.
            LofChatMessages.Sort((x, y) => { return x.CompareChatOrder(y); });
            ChatMessage lMsg = null;
            //single pass to get administration message first and unique

            foreach (ChatMessage msg in LofChatMessages)
            {
                msg.transform.SetAsLastSibling();
                // Only the first admin message in sorted order stays; each later admin entry is
                // detached and returned to the pool.
                if (msg.IsFromAdmin())
                {
                    if (lMsg != null)
                    {
                        msg.transform.SetParent(null);
                        MonoSingleton<GameManager>.Instance.PoolCreatorMenu.ReturnObject(msg.gameObject);
                    }
                    else
                    {
                        lMsg = msg;
                    }
                }
            }

            StartCoroutine(DoWaitAndPositionScroll());
        }

    }

    private List<ChatHistoryEntry> GetChatMessages()
    {
        if (m_IsInGameChat)
        {
            return MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.Chat.Messages;
        }

        return MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby.Chat.Messages;
    }

    private void SendChatMessage(string message)
    {
        if (m_IsInGameChat)
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.SendChatMessage(message);
        }
        else
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby.SendChatMessage(message);
        }
    }

    /// <summary>
    /// Mean entry height, for example content 600 high with 12 children gives 50; returns 1 when
    /// there are no children, so no division by zero happens.
    /// </summary>
    float GetAverageElementHeight()
    {
        if (m_Scroll.content.transform.childCount == 0)
        {
            return 1;
        }

        return m_Scroll.content.sizeDelta.y / m_Scroll.content.transform.childCount;
    }

    int GetAverageElementPerScreen()
    {
        if (m_Scroll.content.transform.childCount == 0)
        {
            return 1;
        }

        // Rounded count of messages per screen, for example a 200-high viewport with 50-high
        // entries gives 4.
        return Mathf.RoundToInt(m_ScrollHeight / GetAverageElementHeight());
    }

    float GetAverageNormalizedScrollPerElement()
    {
        // Returns 1 when the content fits in the viewport, so any position counts as the bottom.
        if (m_Scroll.content.transform.childCount == 0 || m_ScrollHeight >= m_Scroll.content.sizeDelta.y)
        {
            return 1;
        }

        // Scrollable message count; with 12 children and 4 per screen this is 8, so the threshold
        // is 1/8 = 0.125 of the normalized range.
        float lScrollAmount = (m_Scroll.content.transform.childCount - GetAverageElementPerScreen());
        if (lScrollAmount <= 0)
        {
            return 1;
        }

        return 1 / lScrollAmount;
    }


}
