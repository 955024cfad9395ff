using UnityEngine;
using TMPro;

/// <summary>
/// Shows one message at a time on screen and hides it once its time (game time) runs out.
/// </summary>
public class MessageUI : MonoBehaviour
{
    public static MessageUI Instance;

    [Header("UI")]
    [Tooltip("Text box the messages are written to; put it on a child so hiding it keeps this script running")]
    public TextMeshProUGUI messageText;

    [Tooltip("Seconds a message stays when the caller gives no duration")]
    public float defaultDuration = 3f;

    private float hideTimer;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // A message shown before Start stays up.
        if (hideTimer <= 0f && messageText != null)
        {
            messageText.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (hideTimer <= 0f)
        {
            return;
        }

        hideTimer -= Time.deltaTime;
        if (hideTimer <= 0f && messageText != null)
        {
            messageText.gameObject.SetActive(false);
        }
    }

    public void Show(string message, float duration = -1f)
    {
        if (messageText == null)
            return;

        messageText.text = message;
        messageText.gameObject.SetActive(true);
        // Zero or less (callers pass -1) means the default duration.
        hideTimer = duration > 0f ? duration : defaultDuration;
    }
}
