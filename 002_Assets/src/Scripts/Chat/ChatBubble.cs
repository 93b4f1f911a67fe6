// Written for the missing ChatBubble from its callers: the parts of one chat line prefab that ChatHUD fills.
using UnityEngine;

public class ChatBubble : MonoBehaviour
{
	public TextProcessor textSender;
	public TextProcessor textChat;
	public Transform flipper;
	public Transform textGroup;
	public Transform textAnchor;
	public Transform iconAnchor;
	public Renderer[] colorables;
}
