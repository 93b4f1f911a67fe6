// Stand-in for the game's servers: real-money packs and receipt redemption (unverified receipts are refused).
namespace GameServer
{
	public class Store
	{
		public Func<IFormCollection, bool> VerifyReceipt;

		static readonly (string name, string type, int quantity, float price)[] Packs =
		{
			("com.dravador.lostgirl.coins.small", "coins", 1000, 0.99f),
			("com.dravador.lostgirl.coins.large", "coins", 6000, 4.99f),
			("com.dravador.lostgirl.gems.small", "gems", 10, 0.99f),
			("com.dravador.lostgirl.gems.large", "gems", 60, 4.99f),
			("com.dravador.lostgirl.energy.boost", "energy", 1, 0.99f),
		};

		readonly HashSet<string> redeemedOrders = new HashSet<string>();

		public void Map(WebApplication app, GameState s)
		{
			Server.Api(app, s, "GET", "purchases", (ctx, a) =>
				Server.Json(Packs.Select(p => new { p.name, p.price, p.quantity }).ToArray()));
			Server.Api(app, s, "POST", "purchases/redeem", (ctx, a) => Server.Json(Array.Empty<object>()));
			Server.Api(app, s, "POST", "purchases", (ctx, a) =>
			{
				string product = Server.Param(ctx, "product_id"), order = Server.Param(ctx, "orderId");
				var pack = Packs.FirstOrDefault(p => p.name == product);
				if (VerifyReceipt == null || !ctx.Request.HasFormContentType || !VerifyReceipt(ctx.Request.Form))
				{
					return Server.Json(new { type = (string)null, amount = 0, error = "Purchase could not be verified", redeemed = false });
				}
				if (pack.name == null)
				{
					return Server.Json(new { type = (string)null, amount = 0, error = "Unknown product " + product, redeemed = false });
				}
				if (!redeemedOrders.Add(order ?? ""))
				{
					return Server.Json(new { type = (string)null, amount = 0, error = "Purchase already redeemed", redeemed = true });
				}
				return Server.Json(new { pack.type, amount = pack.quantity, error = (string)null, redeemed = true });
			});
		}
	}
}
