// Written for the missing RedemptionResponse from its callers: the server's answer to a purchase redemption.
public class RedemptionResponse
{
	public string type;
	public double amount;
	public string error;
	public bool redeemed;
}
