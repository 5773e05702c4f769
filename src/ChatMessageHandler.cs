/*
 * Displays one chat message as the sender's name in black brackets, followed by the message text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageHandler : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text = null;

    internal void SetMessage(Chat.ChatMessage m)
    {
        text.SetText("<color=black>[" + m.senderName + "]:</color> " + m.message);
    }
}
