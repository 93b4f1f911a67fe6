// Stand-in for Prime31's FacebookSessionDefaultAudience: who sees posts made with publish permissions.
namespace Prime31
{
	public enum FacebookSessionDefaultAudience
	{
		None,
		OnlyMe,
		Friends,
		Everyone
	}
}
