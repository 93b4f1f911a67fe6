/*
 * Holds a tile's current grid cell and, for real tiles, its solved cell. The puzzle moves the
 * current cell one step per slide and compares it with the target to decide whether the puzzle is
 * solved.
 */
using UnityEngine;

public class SliderPiece : MonoBehaviour {
	[System.Serializable]
	public class STPLocation {
		public Vector2 pos ;
		bool staticLoc = false;
		public STPLocation(int x , int y, bool isStatic = false)
		{
			pos = new Vector2((float)x, (float)y);
			staticLoc = isStatic;
		}
		
		public int X {
			get { return (int)pos.x;}
		}
		public int Y {
			get { return (int)pos.y;}
		}
		
		/// <summary>
		/// Each direction shifts the coordinate by one toward the gap on that side, e.g. SlideDown
		/// turns (1,2) into (1,1).
		/// </summary>
		public void SlideLeft() {
			if(staticLoc) return;
			pos.x++;
		}
		public void SlideRight() {
			if(staticLoc) return;
			pos.x--;
		}
		public void SlideUp() {
			if(staticLoc) return;
			pos.y++;
		}
		public void SlideDown() {
			if(staticLoc) return;
			pos.y--;
		}
	}
	public STPLocation myLocation ;
	public STPLocation targetLocation;
	/// <summary>
	/// Stays true for blank tiles, which never get a target.
	/// </summary>
	bool genericPiece = true;
	public enum SlideDirection {
		Left,
		Right,
		Up,
		Down
	}
	
	public void SetLocation(int x , int y)
	{
		myLocation = new STPLocation(x , y);
	} 
	
	public void SetTargetLocation(int x , int y)
	{
		targetLocation = new STPLocation(x , y , true);
		genericPiece = false;
	} 
	
	public void SlidePiece(SlideDirection d) {
		switch(d) {
		case SlideDirection.Down:
			myLocation.SlideDown();
			break;
		case SlideDirection.Up:
			myLocation.SlideUp();
			break;
		case SlideDirection.Left:
			myLocation.SlideLeft();
			break;
		case SlideDirection.Right:
			myLocation.SlideRight();
			break;
		}
	}
	
	public STPLocation GetLocation() { return myLocation;}
	public STPLocation GetTargetLocation() { return targetLocation;}
	
	public  bool IsAtTarget() {
		// A piece with no target counts as in place wherever it sits.
		return (genericPiece) ? true : ((myLocation.X == targetLocation.X && myLocation.Y == targetLocation.Y));
	}
}
