// Stand-in for the game's servers: the VELTAVIK analytics paths /api_sessions and /general_metrics.
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Analytics
	{
		public readonly List<JsonNode> Sessions = new List<JsonNode>(), Metrics = new List<JsonNode>();
		readonly Dictionary<string, int> sessionCounts = new Dictionary<string, int>();

		public void Map(WebApplication app)
		{
			app.MapPost("/api_sessions", async (HttpContext ctx) =>
			{
				JsonNode body = await Read(ctx);
				if (body?["api_key"] == null)
				{
					await Write(ctx, "{\"error\":\"api_key required\"}", 400);
					return;
				}
				int count;
				lock (this)
				{
					Sessions.Add(body);
					string device = body["device_ID"]?.ToString() ?? "";
					sessionCounts[device] = count = sessionCounts.GetValueOrDefault(device) + 1;
				}
				var config = new JsonObject { ["send_events"] = true, ["collect_events"] = true, ["message_batch_size"] = 10, ["event_storage_limit"] = 100,
					["wait_for_completion_timeout_ms"] = 2000, ["min_retry_time_s"] = 2, ["max_retry_time_s"] = 120, ["session_window_s"] = 300 };
				var answer = new JsonObject { ["wifi_config"] = config, ["cell_config"] = config.DeepClone(), ["blacklist"] = new JsonArray(),
					["session_id"] = Guid.NewGuid().ToString("N"), ["session_count"] = count };
				await Write(ctx, answer.ToJsonString(), 200);
			});
			app.MapPost("/general_metrics", async (HttpContext ctx) =>
			{
				JsonNode body = await Read(ctx);
				if (body?["events"] is not JsonArray)
				{
					await Write(ctx, "{\"error\":\"events required\"}", 400);
					return;
				}
				lock (this)
				{
					Metrics.Add(body);
				}
				await Write(ctx, "{}", 200);
			});
			app.MapGet("/api_sessions", (HttpContext ctx) => Write(ctx, List(Sessions), 200));
			app.MapGet("/general_metrics", (HttpContext ctx) => Write(ctx, List(Metrics), 200));
		}

		string List(List<JsonNode> list)
		{
			lock (this)
			{
				return new JsonArray(list.Select(n => n.DeepClone()).ToArray()).ToJsonString();
			}
		}

		static async Task<JsonNode> Read(HttpContext ctx)
		{
			try
			{
				return JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}

		static async Task Write(HttpContext ctx, string text, int status)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength = bytes.Length;
			await ctx.Response.Body.WriteAsync(bytes);
		}
	}
}
