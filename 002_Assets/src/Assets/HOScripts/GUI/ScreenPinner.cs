// Written for the missing ScreenPinner class from its callers: pins the anchor children (TopL ... BotR) to the edges of its camera's view.
using UnityEngine;

public class ScreenPinner : MonoBehaviour
{
	public Camera myCamera;
	public bool updateRightNow = false;

	void Start()
	{
		if (myCamera == null && transform.parent != null)
		{
			myCamera = transform.parent.GetComponent<Camera>();
		}
		updateRightNow = true;
	}

	void LateUpdate()
	{
		if (!updateRightNow || myCamera == null)
		{
			return;
		}
		updateRightNow = false;
		string[] rows = { "Bot", "Mid", "Top" };
		string[] columns = { "L", "M", "R" };
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 3; x++)
			{
				Transform anchor = transform.FindChild(rows[y] + columns[x]);
				if (anchor != null)
				{
					float depth = anchor.position.z - myCamera.transform.position.z;
					Vector3 pos = myCamera.ScreenToWorldPoint(new Vector3(Screen.width * x * 0.5f, Screen.height * y * 0.5f, depth));
					anchor.position = new Vector3(pos.x, pos.y, anchor.position.z);
				}
			}
		}
	}
}
