// Stand-in for Prime31's P31RestKit: the base of the Facebook Graph client.
namespace Prime31
{
	public class P31RestKit
	{
		public bool debugRequests;
	}
}
