// Stand-in for Prime31's EtceteraAndroid: the review prompt is only logged.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("Review prompt: " + title + " " + message);
	}
}
