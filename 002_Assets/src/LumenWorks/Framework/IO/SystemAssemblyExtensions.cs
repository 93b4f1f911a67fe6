/// <summary>
/// Matches any method that takes a WebMessage and returns nothing, so such methods can be passed
/// around as handlers.
/// </summary>
public delegate void WebMessageHandler(WebMessage message);
