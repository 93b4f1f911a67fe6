// Written for the missing LGW3IManager from its callers: the offer wall and ads, a plain stand-in that shows nothing.
using UnityEngine;

public class LGW3IManager : MonoBehaviour
{
	private static LGW3IManager instance;

	public bool shouldShowW3IStuff = false;
	public bool shouldShowInterstitialPopupsOnIOS = false;
	public int interstitialFrequency = 0;

	public static LGW3IManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	public void ShowOfferWall()
	{
		Debug.Log("LGW3IManager: no offer wall on this platform");
	}

	public void showFeaturedOffer()
	{
		Debug.Log("LGW3IManager: no featured offer on this platform");
	}

	public void interstitialEventHappened(int count)
	{
		Debug.Log("LGW3IManager: interstitial event " + count + ", no ads shown");
	}
}
