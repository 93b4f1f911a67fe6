/// <summary>
/// Places an intermission before or after the intro or outro; values run 0 to 3, so PreIntro is the
/// default.
/// </summary>
public enum IntermissionPlacement
{
	PreIntro,
	PostIntro,
	PreOutro,
	PostOutro
}
