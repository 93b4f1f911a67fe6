// Stand-in for Prime31's HTTPVerb: the method of a Graph API request.
namespace Prime31
{
	public enum HTTPVerb
	{
		GET,
		POST
	}
}
