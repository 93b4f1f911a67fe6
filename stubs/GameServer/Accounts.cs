// Stand-in for the game's servers: accounts, sign-in, saves, characters, names, rewards and Facebook links.
namespace GameServer
{
	public class Account
	{
		public int id;
		public string email, password, device_id, facebook_id, last_sign_in_at;
		public int sign_in_count, rewardDay;
		public long lastRewardDate = -1;
		public byte[] data;
		public long timestamp;
		public readonly Dictionary<int, byte[]> saves = new Dictionary<int, byte[]>();
		public readonly HashSet<string> facebookFriends = new HashSet<string>(), invites = new HashSet<string>();
	}

	public class Character
	{
		public int id, player_id, slot, experience;
		public string config, display_name, created_at, updated_at, facebook_id;
		public readonly HashSet<int> friends = new HashSet<int>();
	}

	public partial class GameState
	{
		public readonly Dictionary<string, Account> ByEmail = new Dictionary<string, Account>();
		public readonly Dictionary<string, Account> Tokens = new Dictionary<string, Account>();
		public readonly Dictionary<int, Character> Characters = new Dictionary<int, Character>();
		public int NextAccount = 1001, NextCharacter = 1;

		public IEnumerable<Character> CharactersOf(Account a)
		{
			return Characters.Values.Where(c => c.player_id == a.id).OrderBy(c => c.id);
		}

		public Character Own(HttpContext ctx, Account a, string param = "character_id")
		{
			return Characters.TryGetValue(Server.IntParam(ctx, param, -1), out Character c) && c.player_id == a.id ? c : null;
		}

		public static object Resp(Character c)
		{
			return new { c.config, c.player_id, c.display_name, c.slot, c.id, c.experience, c.created_at, c.updated_at, c.facebook_id };
		}

		public object Player(Account a)
		{
			var chars = CharactersOf(a).ToList();
			return new { a.id, coins = 0, gems = 0, guest = a.email.EndsWith("@guest2"), a.sign_in_count, a.last_sign_in_at,
				characterIds = chars.Select(c => c.id).ToArray(), characters = chars.Select(Resp).ToArray() };
		}
	}

	public static class Accounts
	{
		static readonly string[] Blocklist = { "fuck", "shit", "cunt", "bitch", "nigger", "whore", "admin" };
		const int MaxNameLength = 16;

		public static void Map(WebApplication app, GameState s)
		{
			app.MapPost("/api/sign_in", (HttpContext ctx) =>
			{
				string email = Server.Param(ctx, "email"), password = Server.Param(ctx, "password") ?? "";
				if (string.IsNullOrEmpty(email))
				{
					return Server.Error(422, "email required");
				}
				lock (s)
				{
					if (!s.ByEmail.TryGetValue(email, out Account a))
					{
						if (!string.Equals(Server.Param(ctx, "guest"), "true", StringComparison.OrdinalIgnoreCase))
						{
							return Server.Error(401, "Unauthorized: invalid email or password");
						}
						a = new Account { id = s.NextAccount++, email = email, password = password };
						s.ByEmail[email] = a;
					}
					else if (a.password != password)
					{
						return Server.Error(401, "Unauthorized: invalid email or password");
					}
					string emailUpdate = null, newEmail = Server.Param(ctx, "new_email");
					if (!string.IsNullOrEmpty(newEmail) && newEmail != email && !s.ByEmail.ContainsKey(newEmail))
					{
						s.ByEmail.Remove(email);
						a.email = emailUpdate = newEmail;
						a.password = Server.Param(ctx, "new_password") ?? password;
						s.ByEmail[newEmail] = a;
					}
					a.device_id = Server.Param(ctx, "device_id");
					a.sign_in_count++;
					a.last_sign_in_at = DateTime.UtcNow.ToString("o");
					string token = Guid.NewGuid().ToString("N");
					s.Tokens[token] = a;
					return Server.Json(new { player = s.Player(a), auth_token = token, email_update = emailUpdate });
				}
			});
			app.MapGet("/api/server_time", () => Server.Json(new { server_time = Server.Now() }));

			Server.Api(app, s, "GET", "accounts/{id:int}.json", (ctx, a) =>
				OwnAccount(ctx, a) ? Results.Bytes(a.data ?? Array.Empty<byte>(), "application/octet-stream") : Server.Error(403, "Forbidden"));
			foreach (string verb in new[] { "POST", "PUT" })
			{
				Server.Api(app, s, verb, "accounts/{id:int}.json", (ctx, a) =>
				{
					if (!OwnAccount(ctx, a))
					{
						return Server.Error(403, "Forbidden");
					}
					a.data = Blob(ctx);
					a.timestamp = Server.IntParam(ctx, "timestamp");
					return Server.Json(new { a.timestamp });
				});
				Server.Api(app, s, verb, "saves/{id:int}.json", (ctx, a) =>
				{
					int id = int.Parse((string)ctx.Request.RouteValues["id"]);
					if (s.Characters.TryGetValue(id, out Character c) && c.player_id != a.id)
					{
						return Server.Error(403, "Forbidden");
					}
					a.saves[id] = Blob(ctx);
					return Server.Json(new { timestamp = Server.IntParam(ctx, "timestamp") });
				});
			}
			Server.Api(app, s, "GET", "saves/{id:int}.json", (ctx, a) =>
			{
				int id = int.Parse((string)ctx.Request.RouteValues["id"]);
				if (s.Characters.TryGetValue(id, out Character c) && c.player_id != a.id)
				{
					return Server.Error(403, "Forbidden");
				}
				return Results.Bytes(a.saves.TryGetValue(id, out byte[] b) ? b : Array.Empty<byte>(), "application/octet-stream");
			});

			Server.Api(app, s, "GET", "characters", (ctx, a) => Server.Json(new { characters = s.CharactersOf(a).Select(GameState.Resp).ToArray() }));
			Server.Api(app, s, "POST", "characters", (ctx, a) =>
			{
				string now = DateTime.UtcNow.ToString("o");
				var c = new Character { id = s.NextCharacter++, player_id = a.id, slot = Server.IntParam(ctx, "slot", -1), config = Server.Param(ctx, "config"),
					display_name = Server.Param(ctx, "display_name"), created_at = now, updated_at = now, facebook_id = a.facebook_id };
				s.Characters[c.id] = c;
				return Server.Json(new { character = GameState.Resp(c) });
			});
			Server.Api(app, s, "POST", "characters/{id:int}", (ctx, a) => SaveOrDelete(ctx, a, s, Server.Param(ctx, "_method")));
			Server.Api(app, s, "DELETE", "characters/{id:int}", (ctx, a) => SaveOrDelete(ctx, a, s, "DELETE"));

			Server.Api(app, s, "GET", "name_valid", (ctx, a) =>
			{
				string name = (Server.Param(ctx, "name") ?? "").Trim();
				string reason = name.Length == 0 ? "Name is empty" : name.Length > MaxNameLength ? "Name is too long"
					: Blocklist.Any(w => name.ToLowerInvariant().Contains(w)) ? "Name is not allowed" : null;
				return Server.Json(new { approved = reason == null, name, reason });
			});
			Server.Api(app, s, "GET", "rewards", (ctx, a) =>
			{
				long today = Server.Now() / 86400;
				bool deserves = today > a.lastRewardDate;
				if (deserves)
				{
					a.rewardDay = today == a.lastRewardDate + 1 ? a.rewardDay + 1 : 1;
					a.lastRewardDate = today;
				}
				return Server.Json(new { reward_day = a.rewardDay, deserves_reward = deserves });
			});

			Server.Api(app, s, "POST", "social/facebook/id", (ctx, a) =>
			{
				a.facebook_id = Server.Param(ctx, "id");
				foreach (Character c in s.CharactersOf(a))
				{
					c.facebook_id = a.facebook_id;
				}
				return Server.Json(new { a.facebook_id });
			});
			Server.Api(app, s, "POST", "social/facebook/friends", (ctx, a) =>
			{
				a.facebookFriends.UnionWith(Ids(ctx));
				return Server.Json(new { friends = a.facebookFriends.Count });
			});
			Server.Api(app, s, "POST", "social/facebook/invites", (ctx, a) =>
			{
				int before = a.invites.Count;
				a.invites.UnionWith(Ids(ctx));
				return Results.Text((a.invites.Count - before).ToString());
			});
		}

		static IResult SaveOrDelete(HttpContext ctx, Account a, GameState s, string method)
		{
			if (!s.Characters.TryGetValue(int.Parse((string)ctx.Request.RouteValues["id"]), out Character c) || c.player_id != a.id)
			{
				return Server.Error(403, "Forbidden");
			}
			if (string.Equals(method, "DELETE", StringComparison.OrdinalIgnoreCase))
			{
				Social.Forget(s, c.id);
				s.Characters.Remove(c.id);
				return Server.Json(new { player = s.Player(a) });
			}
			c.display_name = Server.Param(ctx, "display_name") ?? c.display_name;
			c.config = Server.Param(ctx, "config") ?? c.config;
			c.experience = Server.IntParam(ctx, "experience", c.experience);
			c.updated_at = DateTime.UtcNow.ToString("o");
			return Server.Json(new { character = GameState.Resp(c) });
		}

		static bool OwnAccount(HttpContext ctx, Account a)
		{
			return (string)ctx.Request.RouteValues["id"] == a.id.ToString();
		}

		static byte[] Blob(HttpContext ctx)
		{
			var file = ctx.Request.HasFormContentType ? ctx.Request.Form.Files["data"] : null;
			if (file != null)
			{
				using var ms = new MemoryStream();
				file.CopyTo(ms);
				return ms.ToArray();
			}
			return System.Text.Encoding.UTF8.GetBytes(Server.Param(ctx, "data") ?? "");
		}

		public static string[] Ids(HttpContext ctx, string name = "ids")
		{
			try
			{
				return System.Text.Json.JsonSerializer.Deserialize<string[]>(Server.Param(ctx, name) ?? "[]") ?? Array.Empty<string>();
			}
			catch (System.Text.Json.JsonException)
			{
				return Array.Empty<string>();
			}
		}
	}
}
