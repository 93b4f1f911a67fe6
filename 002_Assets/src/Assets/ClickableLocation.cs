// Written for the missing ClickableLocation class from its callers: base of the tappable places on an area map.
using UnityEngine;

public class ClickableLocation : MonoBehaviour
{
	public Area myArea;

	protected virtual void Awake()
	{
	}
}
