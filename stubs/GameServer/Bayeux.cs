// Stand-in for the game's servers: the Bayeux (CometD) long-polling endpoint at /cometd.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Bayeux
	{
		class Client
		{
			public string id;
			public int characterId = -1;
			public bool connected;
			public DateTime seen = DateTime.UtcNow;
			public readonly HashSet<string> subs = new HashSet<string>();
			public readonly List<JsonObject> queue = new List<JsonObject>();
			public TaskCompletionSource<bool> wake;
		}

		readonly Dictionary<string, Client> clients = new Dictionary<string, Client>();
		readonly GameState state;
		public TimeSpan ConnectTimeout;

		public Bayeux(TimeSpan connectTimeout, GameState state)
		{
			ConnectTimeout = connectTimeout;
			this.state = state;
		}

		public void Map(WebApplication app)
		{
			app.MapPost("/cometd", (Func<HttpContext, Task<IResult>>)Handle);
			app.MapPost("/cometd/{**rest}", (Func<HttpContext, Task<IResult>>)Handle);
		}

		async Task<IResult> Handle(HttpContext ctx)
		{
			string text = ctx.Request.HasFormContentType ? ctx.Request.Form["message"].ToString() : await new StreamReader(ctx.Request.Body).ReadToEndAsync();
			JsonNode body;
			try
			{
				body = JsonNode.Parse(text);
			}
			catch (JsonException)
			{
				return Server.Error(400, "Bad Request: not JSON");
			}
			var messages = body is JsonArray arr ? arr.OfType<JsonObject>().ToList() : body is JsonObject one ? new List<JsonObject> { one } : new List<JsonObject>();
			var replies = new JsonArray();
			JsonObject connectReply = null;
			Client connecting = null;
			foreach (JsonObject m in messages)
			{
				string channel = Str(m["channel"]), clientId = Str(m["clientId"]);
				var ext = m["ext"] as JsonObject;
				bool tokenOk = ext == null || ext["authToken"] == null || TokenValid(Str(ext["authToken"]));
				var r = new JsonObject { ["channel"] = channel, ["successful"] = true };
				if (m["id"] != null)
				{
					r["id"] = m["id"].DeepClone();
				}
				if (ext != null)
				{
					r["ext"] = ext.DeepClone();
				}
				lock (this)
				{
					clients.TryGetValue(clientId ?? "", out Client c);
					if (channel == "/meta/handshake")
					{
						c = new Client { id = Guid.NewGuid().ToString("N") };
						clients[c.id] = c;
						r["clientId"] = c.id;
						r["version"] = "1.0";
						r["supportedConnectionTypes"] = new JsonArray("long-polling");
						r["advice"] = Advice("retry");
					}
					else if (c == null)
					{
						r["successful"] = false;
						r["error"] = "402::Unknown client";
						r["advice"] = Advice("handshake");
					}
					else if (!tokenOk)
					{
						r["successful"] = false;
						r["error"] = "403::Invalid auth token";
					}
					else
					{
						r["clientId"] = c.id;
						c.seen = DateTime.UtcNow;
						if (ext != null && int.TryParse(ext["character_id"]?.ToString(), out int charId))
						{
							c.characterId = charId;
						}
						switch (channel)
						{
							case "/meta/connect":
								r["advice"] = Advice("retry");
								connectReply = r;
								connecting = c;
								break;
							case "/meta/subscribe":
							case "/meta/unsubscribe":
								r["subscription"] = m["subscription"]?.DeepClone();
								foreach (string sub in Subscriptions(m["subscription"]))
								{
									bool joins = channel == "/meta/subscribe" && !c.subs.Contains(sub);
									if (channel == "/meta/subscribe")
									{
										c.subs.Add(sub);
									}
									else if (!c.subs.Remove(sub))
									{
										continue;
									}
									if (sub.StartsWith("/lobby/") && (joins || channel == "/meta/unsubscribe"))
									{
										JoinedOrLeft(c, sub, joins);
									}
								}
								break;
							case "/meta/disconnect":
								clients.Remove(c.id);
								c.wake?.TrySetResult(true);
								foreach (string sub in c.subs.Where(x => x.StartsWith("/lobby/")))
								{
									JoinedOrLeft(c, sub, false);
								}
								break;
							default:
								var delivered = new JsonObject { ["channel"] = channel, ["data"] = m["data"]?.DeepClone() };
								if (m["id"] != null)
								{
									delivered["id"] = m["id"].DeepClone();
								}
								if (ext != null)
								{
									var shared = (JsonObject)ext.DeepClone();
									shared.Remove("authToken");
									delivered["ext"] = shared;
								}
								Deliver(channel, delivered);
								break;
						}
					}
				}
				if (r != connectReply)
				{
					replies.Add(r);
				}
			}
			if (connecting != null)
			{
				Task wait = null;
				lock (this)
				{
					if (connecting.connected && connecting.queue.Count == 0)
					{
						connecting.wake?.TrySetResult(false);
						connecting.wake = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
						wait = connecting.wake.Task;
					}
					connecting.connected = true;
				}
				if (wait != null)
				{
					await Task.WhenAny(wait, Task.Delay(ConnectTimeout, ctx.RequestAborted));
				}
				lock (this)
				{
					foreach (JsonObject q in connecting.queue)
					{
						replies.Add(q);
					}
					connecting.queue.Clear();
					connecting.seen = DateTime.UtcNow;
				}
				replies.Add(connectReply);
			}
			return Results.Text(replies.ToJsonString(), "application/json");
		}

		public void Publish(string channel, object data)
		{
			lock (this)
			{
				Deliver(channel, new JsonObject { ["channel"] = channel, ["data"] = JsonSerializer.SerializeToNode(data, Server.JsonOptions) });
			}
		}

		// The lobby's other chatters hear of a join or a leave as a ServerEvent.
		void JoinedOrLeft(Client c, string lobby, bool joined)
		{
			var contents = new Dictionary<string, string> { ["action"] = joined ? "joined" : "left", ["character_id"] = c.characterId.ToString(), ["message"] = c.characterId + (joined ? " joined" : " left") };
			var data = JsonSerializer.SerializeToNode(new { messageType = "ServerEvent", from = 0, to = -1, contents }, Server.JsonOptions);
			foreach (Client other in clients.Values.Where(o => o != c && o.subs.Contains(lobby)))
			{
				other.queue.Add(new JsonObject { ["channel"] = lobby, ["data"] = data.DeepClone() });
				other.wake?.TrySetResult(true);
			}
		}

		public List<int> Chatters(string channel)
		{
			lock (this)
			{
				DateTime stale = DateTime.UtcNow - ConnectTimeout - TimeSpan.FromSeconds(30);
				foreach (Client gone in clients.Values.Where(c => c.seen < stale && c.wake == null || c.seen < stale - ConnectTimeout).ToList())
				{
					clients.Remove(gone.id);
				}
				return clients.Values.Where(c => c.characterId >= 0 && c.subs.Contains(channel)).Select(c => c.characterId).Distinct().OrderBy(i => i).ToList();
			}
		}

		void Deliver(string channel, JsonObject message)
		{
			foreach (Client c in clients.Values.Where(c => c.subs.Any(sub => Matches(sub, channel))))
			{
				c.queue.Add((JsonObject)message.DeepClone());
				c.wake?.TrySetResult(true);
			}
		}

		bool TokenValid(string token)
		{
			lock (state)
			{
				return token != null && state.Tokens.ContainsKey(token);
			}
		}

		JsonObject Advice(string reconnect)
		{
			return new JsonObject { ["reconnect"] = reconnect, ["interval"] = 0, ["timeout"] = (long)ConnectTimeout.TotalMilliseconds };
		}

		static string Str(JsonNode n)
		{
			return n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToString();
		}

		static IEnumerable<string> Subscriptions(JsonNode n)
		{
			return n is JsonArray a ? a.Select(Str).Where(x => x != null) : n != null ? new[] { Str(n) } : Enumerable.Empty<string>();
		}

		static bool Matches(string sub, string channel)
		{
			if (sub.EndsWith("/**"))
			{
				return channel.StartsWith(sub.Substring(0, sub.Length - 2));
			}
			if (sub.EndsWith("/*"))
			{
				string prefix = sub.Substring(0, sub.Length - 1);
				return channel.StartsWith(prefix) && channel.IndexOf('/', prefix.Length) < 0;
			}
			return sub == channel;
		}
	}
}
