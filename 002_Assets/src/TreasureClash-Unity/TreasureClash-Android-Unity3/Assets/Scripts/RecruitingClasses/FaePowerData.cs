using UnityEngine;

/// <summary>
/// Pairs a fae power name with the server time it was claimed.
/// </summary>
public class FaePowerData {
	public string faePowerName;
	public uint claimTime; //in seconds, from server
	public FaePowerData(string name, uint time){
		faePowerName	= name;
		claimTime		= time;
	}
}
