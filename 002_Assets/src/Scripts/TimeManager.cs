/*
 * Estimates server time by adding the seconds since startup to a base time fetched from the
 * server.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour 
{
	private static TimeManager instance;
	
	private uint startTime = 0;
	
	public static TimeManager Instance{get{return instance;}}
	public uint StartTime{get{return startTime;}}
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;
	}
	
	void Start()
	{
		Debug.Log("TimeManager Start()");
		WebRequestManager.Instance.GetServerTime(
			(serverTime) =>
			{
				startTime = serverTime;
			},
			null);
	}
	
	public uint getCurrentServerTime()
	{
		return startTime + (uint)Time.realtimeSinceStartup;
	}
	
	public int getTimeFromNow(int hours, int minutes, int seconds)
	{
		// Converts the parts to total seconds; for example, 1 h 2 min 3 s gives 3723.
		return hours * 60 * 60 + minutes * 60 + seconds;
	}

    public void UpdateServerTime()
    {
        WebRequestManager.Instance.GetServerTime(
            (serverTime) =>
            {
                // Subtracting the elapsed realtime keeps getCurrentServerTime accurate: a server
                // time of 1000 fetched at 40 s gives a base of 960, so at 100 s it reports 1060.
                startTime = serverTime - (uint)Time.realtimeSinceStartup;
            },
            null);
    }
}
