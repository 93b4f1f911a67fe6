/// <summary>
/// Lists fourteen web message kinds, numbered 0 to 13, so Nil is zero and the default, and
/// Expression is 13.
/// </summary>
public enum WebMessageType
{
	Nil,
	ServerEvent,
	TextChat,
	Message,
	Gift,
	GiftResp,
	FriendReq,
	FriendReqResp,
	ConfigRequest,
	ConfigRequestResp,
	Move,
	PrivateChatInvite,
	PrivateChatInviteResp,
	Expression
}
