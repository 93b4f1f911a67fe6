using UnityEngine;

/// <summary>
/// A draggable word. Update stays off until the block is pressed, and runs until the block is
/// dropped on a matching slot or has slid back to its origin.
/// </summary>
public class WordBlock : MonoBehaviour {

	public TextMesh textMesh;
	
	private bool isDrag;
	private bool resetting;
	
	private Vector3 resetDirection;
 	private Vector3 origin;
	private Transform myTransform;

	private TextProcessor tp;
	private BoxCollider bc;

	public string Text
	{
		get
		{
			if (null != textMesh)
			{
				return textMesh.text;
			}
			else
			{
				Debug.LogError("TextMesh in WordBlock is null.");
				return null;
			}
		}
		set 
		{
			if (null != tp)
			{
				tp.OnSetText(value);
			}
		}
	}
	
	public BoxCollider WordCollider {
		get {
			return bc;
		}
	}
	
	public Vector3 Origin {
		get {
			return origin;
		}
		set {
			origin = value;
		}
	}

	void Awake()
	{
		isDrag = false;
		resetting = false;
		
		myTransform = transform;
		origin = myTransform.position;
		
		textMesh = gameObject.GetComponent(typeof (TextMesh)) as TextMesh;
		tp = gameObject.GetComponent(typeof (TextProcessor)) as TextProcessor;
		bc = gameObject.GetComponent(typeof (BoxCollider)) as BoxCollider;
		enabled = false;
	}

	void Update () 
	{
		if (resetting) {
			MoveToOrigin ();
			return;
		}
		
		if (Input.GetMouseButtonDown (0)) {
			GetComponent<BoxCollider>().enabled = false;
			isDrag = true;
		}
		if (Input.GetMouseButtonUp (0)) {
			// The slot is checked before the collider is re-enabled, so the ray cannot hit this
			// block itself.
			CheckMouseOverSlot ();
			GetComponent<BoxCollider>().enabled = true;
			isDrag = false;
		}

		if (isDrag)
			DragText ();
	}
	
	// Update is disabled once the block is back at its origin
	void MoveToOrigin () {
		float speed = 5.0f;
		
		// Each frame the block covers deltaTime * 5 of the remaining distance, about 8% at 60 fps.
		// It never lands exactly, hence the 1-unit tolerance.
		myTransform.position = Vector3.Lerp(myTransform.position, Origin, Time.deltaTime * speed);
		
		if (InRange(myTransform.position, Origin, 1f)) {
			resetting = false;
			enabled = false;
		}
	}
	
	/// <summary>
	/// Only x and y are compared. Depth is ignored.
	/// </summary>
	bool InRange (Vector3 a, Vector3 b, float epsilon) {
		if (Mathf.Abs(a.x - b.x) <= epsilon && Mathf.Abs(a.y - b.y) <= epsilon) {
			return true;
		}
		return false;
	}
	
	void DragText()
	{
		transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		// To offset the position of the dragged text so that it is under the user's prefered touch
		transform.position += new Vector3(bc.size.x / 2, 0, 0);
		
		Vector3 aPosition = textMesh.transform.position;
		// The mouse point has no depth of its own, so the text is put back at the origin's depth.
		aPosition.z = Origin.z;
		textMesh.transform.position = aPosition;
	}
	
	// Only called by callback function from GUIbutton when the screen is clicked and press object is itself
	// We enable Update function because the word block may not arrive at the target slot and need to be reset back to its position.
	void OnGUIButtonPressed(GUIButton b)
	{
		isDrag = true;
		enabled = true;		
	}
	
	void CheckMouseOverSlot()
	{
 		Vector3 mousePos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		Vector3 pos = new Vector3 (mousePos.x, mousePos.y, Origin.z);
		RaycastHit hitInfo = new RaycastHit();
		// The ray is cast from the block's depth along -z for up to 1000 units. Hitting nothing,
		// or anything that is not a WordSlot, sends the block home.
		Ray rayToCast = new Ray (pos, -Vector3.forward);
		float maxDistance = 1000.0f;
		
		Debug.DrawRay (rayToCast.origin, rayToCast.direction * 1000.0f, Color.red);
		if (Physics.Raycast (rayToCast, out hitInfo, maxDistance))
		{
			Debug.Log("WordBlock hit WordSlot");
			GameObject go = hitInfo.transform.gameObject;
			Debug.Log("Name of hit word slot: " + go.name);
			
			WordSlot ws = go.GetComponent<WordSlot>();
			if (null != ws)
			{
				if (ws.OnDragOver(this))
				{
					// The word was accepted. The slot now shows its own copy, so this block is
					// removed.
					Destroy(gameObject);
				}
				else
				{
					resetting = true;
				}
			}
			else
			{
				resetting = true;
			}
		}
		else
		{
			resetting = true;
		}
	}
}
