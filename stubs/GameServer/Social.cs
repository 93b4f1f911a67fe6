// Stand-in for the game's servers: friends, messages, gifts, gift requests, chat rooms and the leaderboard.
using System.Globalization;
using System.Text.Json;

namespace GameServer
{
	public partial class GameState
	{
		public readonly List<(int from, int to)> FriendRequests = new List<(int, int)>();
		public readonly List<Message> Messages = new List<Message>();
		public readonly List<Gift> Gifts = new List<Gift>();
		public readonly List<(int from, int to, string item)> GiftRequests = new List<(int, int, string)>();
		public readonly Dictionary<string, Dictionary<int, Score>> Scores = new Dictionary<string, Dictionary<int, Score>>();
	}

	public class Message { public int id, from, to; public string type, contents; }
	public class Gift { public int id, sender_id, to; public string item_name; public long time; public bool claimed; }
	public class Score { public int id, xp, treasure, assignment; public string display_name, config; public long week; }

	public static class Social
	{
		static readonly string[] Lobbies = { "/lobby/1", "/lobby/2", "/lobby/3" };
		const int LobbyCapacity = 20;

		public static void Map(WebApplication app, GameState s, Bayeux bayeux)
		{
			Mine(app, s, "GET", "friends", (ctx, me) => Lists(s, "friends", me.friends));
			Mine(app, s, "GET", "pending_friends", (ctx, me) => Lists(s, "pending_friends", s.FriendRequests.Where(r => r.from == me.id).Select(r => r.to)));
			Mine(app, s, "GET", "friend_requests", (ctx, me) => Lists(s, "friend_requests", s.FriendRequests.Where(r => r.to == me.id).Select(r => r.from)));
			Mine(app, s, "POST", "pending_friends", (ctx, me) =>
			{
				int other = Server.IntParam(ctx, "id", -1);
				if (!s.Characters.ContainsKey(other) || other == me.id)
				{
					return Server.Json(new { error = "No such character" });
				}
				if (!me.friends.Contains(other) && !s.FriendRequests.Contains((me.id, other)))
				{
					s.FriendRequests.Add((me.id, other));
					bayeux.Publish("/character/" + other, new { messageType = "FriendReq", from = me.id, to = other });
				}
				return Lists(s, "pending_friends", s.FriendRequests.Where(r => r.from == me.id).Select(r => r.to));
			});
			foreach (var (path, accept) in new[] { ("friends", true), ("friend_requests", false) })
			{
				Mine(app, s, "POST", path, (ctx, me) =>
				{
					int other = Server.IntParam(ctx, "id", -1);
					if (s.FriendRequests.RemoveAll(r => r.from == other && r.to == me.id) == 0)
					{
						return Server.Json(new { error = "No such friend request" });
					}
					if (accept && s.Characters.TryGetValue(other, out Character them))
					{
						s.FriendRequests.RemoveAll(r => r.from == me.id && r.to == other);
						me.friends.Add(other);
						them.friends.Add(me.id);
					}
					bayeux.Publish("/character/" + other, new { messageType = "FriendReqResp", from = me.id, to = other,
						contents = new Dictionary<string, string> { ["action"] = accept ? "accept" : "refuse" } });
					return Lists(s, "friends", me.friends);
				});
			}
			Mine(app, s, "GET", "suggested_friends", (ctx, me) =>
			{
				var list = s.Characters.Values.Where(c => c.player_id != me.player_id && !me.friends.Contains(c.id)
					&& !s.FriendRequests.Any(r => (r.from == me.id && r.to == c.id) || (r.from == c.id && r.to == me.id)))
					.OrderBy(c => c.id).Take(Math.Max(0, Server.IntParam(ctx, "count", 10)));
				return Server.Json(new { characters = list.Select(GameState.Resp).ToArray() });
			});
			Server.Api(app, s, "GET", "characters/search", (ctx, a) =>
			{
				string name = (Server.Param(ctx, "name") ?? "").Trim();
				var ids = new HashSet<string>(Accounts.Ids(ctx, "facebook_ids"));
				var list = s.Characters.Values.Where(c => c.player_id != a.id && ((name.Length > 0 && c.display_name != null
					&& c.display_name.Contains(name, StringComparison.OrdinalIgnoreCase)) || (c.facebook_id != null && ids.Contains(c.facebook_id))));
				return Server.Json(new { characters = list.OrderBy(c => c.id).Select(GameState.Resp).ToList(), error = (string)null });
			});

			Mine(app, s, "GET", "messages", (ctx, me) =>
			{
				int after = Server.IntParam(ctx, "after_id", 0);
				return Server.Json(s.Messages.Where(m => m.to == me.id && m.id > after).ToList());
			});
			Mine(app, s, "POST", "messages", (ctx, me) =>
			{
				var m = new Message { id = s.Messages.Count + 1, from = me.id, to = Server.IntParam(ctx, "to", -1), type = Server.Param(ctx, "type"), contents = Server.Param(ctx, "contents") };
				if (m.type == "Gift")
				{
					var contents = JsonSerializer.Deserialize<Dictionary<string, string>>(m.contents ?? "{}");
					contents.TryGetValue("gift", out string item);
					var g = new Gift { id = s.Gifts.Count + 1, sender_id = me.id, to = m.to, item_name = item, time = Server.Now() };
					s.Gifts.Add(g);
					s.GiftRequests.RemoveAll(r => r.from == m.to && r.to == me.id && r.item == item);
					contents["id"] = g.id.ToString();
					m.contents = JsonSerializer.Serialize(contents, Server.JsonOptions);
				}
				s.Messages.Add(m);
				return Server.Json(new { m.id });
			}, "from");
			Mine(app, s, "GET", "gifts", (ctx, me) =>
				Server.Json(s.Gifts.Where(g => g.to == me.id && !g.claimed).Select(g => new { g.id, g.sender_id, g.item_name }).ToList()));
			Mine(app, s, "GET", "gifts/pending", (ctx, me) =>
			{
				var pending = new Dictionary<string, uint>();
				foreach (Gift g in s.Gifts.Where(g => g.sender_id == me.id && !g.claimed))
				{
					pending[g.to.ToString()] = (uint)g.time;
				}
				return Server.Json(pending);
			});
			Mine(app, s, "POST", "gifts/claim/{id:int}", (ctx, me) =>
			{
				Gift g = s.Gifts.FirstOrDefault(x => x.id.ToString() == (string)ctx.Request.RouteValues["id"] && x.to == me.id);
				if (g == null)
				{
					return Server.Error(404, "Not Found");
				}
				g.claimed = true;
				return Server.Json(new { g.id, g.claimed });
			});
			Mine(app, s, "POST", "gift_requests", (ctx, me) =>
			{
				int to = Server.IntParam(ctx, "to_character_id", -1);
				foreach (string item in Accounts.Ids(ctx, "item_list"))
				{
					if (!s.GiftRequests.Contains((me.id, to, item)))
					{
						s.GiftRequests.Add((me.id, to, item));
					}
				}
				return Server.Json(new { requests = s.GiftRequests.Count(r => r.from == me.id) });
			});
			Mine(app, s, "GET", "gift_requests", (ctx, me) =>
				Server.Json(s.GiftRequests.Where(r => r.to == me.id).Select(r => new { item_name = r.item, character_id = r.from }).ToList()));

			Server.Api(app, s, "GET", "chat_rooms", (ctx, a) => Server.Json(Lobbies.Select((name, i) =>
				new { name, index = i, chatters = bayeux.Chatters(name), capacity = LobbyCapacity }).ToList()));

			foreach (string period in new[] { "weekly", "alltime" })
			{
				Server.Api(app, s, "POST", "leaderboard/" + period, (ctx, a) =>
				{
					if (!s.Characters.TryGetValue(Server.IntParam(ctx, "id", -1), out Character c) || c.player_id != a.id)
					{
						return Server.Error(403, "Forbidden");
					}
					if (!s.Scores.TryGetValue(period, out var board))
					{
						s.Scores[period] = board = new Dictionary<int, Score>();
					}
					board[c.id] = new Score { id = c.id, display_name = Server.Param(ctx, "display_name"), config = Server.Param(ctx, "config"),
						xp = Server.IntParam(ctx, "xp"), treasure = Server.IntParam(ctx, "treasure"), assignment = Server.IntParam(ctx, "assignment"), week = Week() };
					return Server.Json(new { rank = Ranked(s, period, "xp").FindIndex(x => x.id == c.id) + 1 });
				});
			}
			Server.Api(app, s, "GET", "leaderboard/{period}/{type}/{page:int}", (ctx, a) =>
			{
				var v = ctx.Request.RouteValues;
				return Page(Ranked(s, (string)v["period"], (string)v["type"]), int.Parse((string)v["page"]), Server.IntParam(ctx, "page_size", 10));
			});
			Server.Api(app, s, "GET", "leaderboard/alltime/{type}/user/{id:int}", (ctx, a) =>
			{
				var v = ctx.Request.RouteValues;
				var ranked = Ranked(s, "alltime", (string)v["type"]);
				int size = Math.Max(1, Server.IntParam(ctx, "page_size", 10));
				int at = Math.Max(0, ranked.FindIndex(x => x.id.ToString() == (string)v["id"]));
				return Page(ranked, at / size, size);
			});
		}

		static void Mine(WebApplication app, GameState s, string method, string path, Func<HttpContext, Character, IResult> handler, string param = "character_id")
		{
			Server.Api(app, s, method, path, (ctx, a) =>
			{
				Character me = s.Own(ctx, a, param);
				return me == null ? Server.Error(403, "Forbidden: " + param + " is not yours") : handler(ctx, me);
			});
		}

		static IResult Lists(GameState s, string field, IEnumerable<int> ids)
		{
			int[] list = ids.Where(s.Characters.ContainsKey).Distinct().OrderBy(i => i).ToArray();
			var resp = new Dictionary<string, object> { [field] = list, ["characters"] = list.Select(i => GameState.Resp(s.Characters[i])).ToArray() };
			return Server.Json(resp);
		}

		static long Week()
		{
			return ISOWeek.GetYear(DateTime.UtcNow) * 100L + ISOWeek.GetWeekOfYear(DateTime.UtcNow);
		}

		static List<Score> Ranked(GameState s, string period, string type)
		{
			if (period == "findme")
			{
				period = "alltime";
			}
			if (!s.Scores.TryGetValue(period, out var board))
			{
				return new List<Score>();
			}
			Func<Score, int> key = type == "treasures" ? x => x.treasure : type == "assignments" ? x => x.assignment : x => x.xp;
			return board.Values.Where(x => period != "weekly" || x.week == Week()).OrderByDescending(key).ThenBy(x => x.id).ToList();
		}

		static IResult Page(List<Score> ranked, int page, int size)
		{
			size = Math.Max(1, size);
			page = Math.Max(0, page);
			return Server.Json(ranked.Skip(page * size).Take(size).Select((x, i) => new { rank = page * size + i + 1, x.id, x.display_name, x.config, x.xp, x.treasure, x.assignment }).ToList());
		}

		public static void Forget(GameState s, int id)
		{
			s.FriendRequests.RemoveAll(r => r.from == id || r.to == id);
			s.GiftRequests.RemoveAll(r => r.from == id || r.to == id);
			foreach (Character c in s.Characters.Values)
			{
				c.friends.Remove(id);
			}
		}
	}
}
