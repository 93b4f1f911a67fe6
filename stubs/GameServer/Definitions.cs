// Stand-in for the game's servers: the definition manifest and the CSV files of Definitions/.
using System.Security.Cryptography;

namespace GameServer
{
	public static class Definitions
	{
		public static void Map(WebApplication app, GameState s, string dir)
		{
			string root = Path.GetFullPath(dir);
			Server.Api(app, s, "GET", "definitions", (ctx, a) =>
			{
				string baseUrl = ctx.Request.Scheme + "://" + ctx.Request.Host + "/definitions/";
				var files = Directory.Exists(root) ? Directory.GetFiles(root).Select(Path.GetFileName).Where(n => !n.StartsWith(".")).OrderBy(n => n, StringComparer.Ordinal) : Enumerable.Empty<string>();
				return Server.Json(new Dictionary<string, object[]>
				{
					["definitions"] = files.Select(n => (object)new
					{
						md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(Path.Combine(root, n)))).ToLowerInvariant(),
						url = baseUrl + Uri.EscapeDataString(n),
						file_name = n
					}).ToArray()
				});
			});
			app.MapGet("/definitions/{**name}", (string name) =>
			{
				string path = Path.GetFullPath(Path.Combine(root, name ?? ""));
				if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name || name.StartsWith(".") || Path.GetDirectoryName(path) != root.TrimEnd(Path.DirectorySeparatorChar))
				{
					return Server.Error(403, "Forbidden: not a definition file");
				}
				return File.Exists(path) ? Results.File(path, "text/csv; charset=utf-8") : Server.Error(404, "Not Found");
			});
		}
	}
}
