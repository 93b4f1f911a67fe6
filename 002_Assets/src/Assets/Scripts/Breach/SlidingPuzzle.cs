/*
 * Runs a sliding tile puzzle on a width-by-height grid. Start maps the flat mountPointArr into a
 * 2D grid of mount transforms, then a subclass's Start calls LoadPuzzle to create tiles from
 * Resources, record the gap and shuffle. Clicks reach OnGUIButtonClicked. TryMove updates the
 * piece's logical cell and the gap, and the TileSlide coroutine animates the tile and then checks
 * for a solve. The puzzle array, the empty coordinates and every piece's location must stay in
 * step. Win or OnTimeExpired shows the end menu and closes the analytics session opened in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlidingPuzzle : MonoBehaviour
{

	/// <summary>
	/// Cell of the first tile whose resource failed to load; it becomes the gap, and the shuffle
	/// returns the gap here. (-1,-1) means none found yet.
	/// </summary>
	public Vector2 missingPiece  ;
	/// <summary>
	/// Pieces indexed [x, y] by current logical cell; the gap's entry is null or unset.
	/// </summary>
	public SliderPiece[,] puzzle;
	Transform[,] mountPoints;
	public Transform[] mountPointArr;
	/// <summary>
	/// Current cell of the gap, changed by every real or setup move.
	/// </summary>
	public Vector2 empty;
	/// <summary>
	/// Mount position of the gap before a move, used by TileSlide as the tile's destination.
	/// </summary>
	public Vector3 emptyLoc ;
	public GameObject blankTile;
	public int width = 3;
	public int height = 3;
	public float slideSpeed = 2.5f;
	public string myLoadPath = string.Empty;
	public float timeLimit = 10f;
	
	
	/// <summary>
	/// True from an accepted click until the slide finishes, so clicks made during a slide are
	/// dropped.
	/// </summary>
	protected bool busy;

	protected Location myLocation;

	private bool currentlyInSlidingPuzzle = false;
	
	/// <summary>
	/// Set in Awake to the most recently awakened puzzle.
	/// </summary>
	protected static SlidingPuzzle _instance;
	public static SlidingPuzzle Instance 
	{
		get { return _instance;}
	}
	// Sounds
	public Animation plateAnimation;
	private AudioClip plateSound;
	private AudioClip solvedSound;
	
	/// <summary>
	/// Publishes the instance, loads this scene's location and the sounds, and opens the analytics
	/// session that SlidingPuzzleOver ends.
	/// </summary>
	protected void Awake()
	{
		_instance = this;
		myLocation = DefinitionLoader.Instance.GetLocation(Application.loadedLevelName);
		SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.GameHUD);
		plateSound = Resources.Load("Sounds/Effects/Puzzle Slide") as AudioClip;
		solvedSound = Resources.Load("Sounds/Effects/Puzzle Solved Fanfare") as AudioClip;
		
		Dictionary<string, string> FlurryDictionary = FlurryDictionaryCreator.createFlurryDictionary();
		FlurryDictionary.Add("Area.fullName", myLocation.GetFullName());
		TapWatcher.startTapWatcher();
		UnityVeltavikPlugin.SendGeneralEvent("breach_started", new object[] { myLocation }, null);
		FlurryAndroid.logEvent("breach_session", FlurryDictionary, true);
		currentlyInSlidingPuzzle = true;
	}
	
	protected virtual void Start ()
	{
		
		// mountPointArr is read as i * width + j and needs width*height entries; e.g. on 3x3, cell
		// [1,2] uses element 5. This must run before LoadPuzzle, so subclasses call base.Start()
		// first.
		mountPoints = new Transform[width , height];
		for(int i =  0 ; i < width ; i++)
		{
			for(int j = 0  ; j < height ; j++)
			{
				mountPoints[i,j] = mountPointArr[ i * width + j];
			}
		}
	}
	
	void OnSceneLoaded ()
	{
		// A time limit of zero or less starts no timer and leaves camera scrolling on.
		timeLimit = myLocation.timesAvailable[myLocation.CurrentLevel];
		if(HUDBase.Instance != null && HUDBase.Instance is  GameHUD && timeLimit > 0)
		{
			(HUDBase.Instance as GameHUD).StartGameTimer(timeLimit, this.gameObject);
			HUDBase.Instance.canScrollCamera = false;
			Debug.Log("No scrolling for you!");
		}
		
	}
	
	// Work around to play animation after scene has loaded
	void OnSceneFadedIn ()
	{
		//Play Plate Animation
		if ( plateAnimation != null )
		{
			plateAnimation.Play();
		}
	}
	
 	protected void LoadPuzzle(SlidingTilePuzzles myPuzzle , SlidingTilePuzzleSizes mySize)
	{
		bool isBlank = false;
		missingPiece = new Vector2( -1,-1);
		// Make grid of pieces
		puzzle = new SliderPiece[width , height];
		// Pads to two digits, e.g. a puzzle value of 2 becomes "02".
		string puzzleNumberLoad = ((int)myPuzzle).ToString();
		if((int)myPuzzle < 10){
			puzzleNumberLoad = "0" + puzzleNumberLoad;
		}
		
		for(int i = 0 ; i < width ; i++)
		{
			for(int j = 0 ; j < height ; j++)
			{
				// With size p4x4 and puzzle value 2, cell [0,0] loads ".../4x4/02/1-1" under
				// myLoadPath; Substring(1) drops the leading p of the size name.
				string loaderPath = "SlidingTilePuzzles/"+ myLoadPath +"/" + mySize.ToString().Substring(1) + "/" + puzzleNumberLoad + "/" + ( i + 1 ) + "-" + ( j + 1 ) ;
				
				Object sTile =  Resources.Load(loaderPath);
				GameObject tile = null;
				// The first missing resource marks the gap and creates no tile; any later missing
				// cell gets a blank tile.
				if (sTile == null)
				{
					if ( missingPiece.x < 0 || missingPiece.y < 0 )
					{
						missingPiece = new Vector2( i , j );
					}
					else
					{
						//Make blank piece
		
						tile = Instantiate(blankTile) as GameObject;
						isBlank = true;
						
					}
					
				}
				else 
				{
					tile = Instantiate(sTile as GameObject) as GameObject ;
					isBlank = false;
				}
				if (tile != null) 
				{
					// Parenting to the mount and zeroing puts the tile on the mount, and
					// reparenting to the puzzle keeps that world position.
					tile.transform.parent = mountPoints[i , j];
					tile.transform.localPosition = Vector3.zero;
					tile.transform.parent = transform;
					SliderPiece sp = tile.GetComponentInChildren<SliderPiece>();
					sp.SetLocation(i , j);
					// Blank tiles get no target, so IsAtTarget treats them as placed.
					if(!isBlank)
					{
						sp.SetTargetLocation(i , j);
					}
					puzzle[i , j] = sp;
				}
			}
		}
		
		//Set Up Variables
		empty = new Vector2(missingPiece.x , missingPiece.y);
		// Reshuffles until the start state is not already solved.
		do{	
			RandomizePieces();
		}while (IsPuzzleSolved());
	}
	
	void OnGUIButtonClicked(GUIButton b)
	{
		if(busy) {
			return;
		}

		SliderPiece sp = b.GetComponent<SliderPiece>();
		if(sp == null) return;
		
		busy = true;
		TutorialManager.Instance.OnClearTutorial();
		// On an illegal move busy is cleared at once; on a legal one TileSlide clears it.
		if ( !TryMove(sp)  )
		{	
			busy =false;
		}
	}
	
	//Moves the tile and returns wether or not it was able to move
	bool TryMove(SliderPiece sp)
	{ 
		// A move is legal only when the piece is next to the gap on one axis; e.g. with the gap at
		// (1,1), a piece at (1,2) slides Down to (1,1) and the gap moves to (1,2). emptyLoc is
		// read before empty changes, so it holds the destination.
		Vector2 target = new Vector2( sp.GetLocation().X , sp.GetLocation().Y);
		emptyLoc = GetEmptyPieceLocation();
		if ( target.x == empty.x && target.y == (empty.y + 1) ) {
			sp.SlidePiece(SliderPiece.SlideDirection.Down);
			emptyLoc = GetEmptyPieceLocation();
			empty.y++;	
			StartCoroutine("TileSlide" , sp);
			return true;
		}else if ( target.x == empty.x && target.y == (empty.y - 1) ) {
			sp.SlidePiece(SliderPiece.SlideDirection.Up);
			empty.y--;
			StartCoroutine("TileSlide" , sp);
			return true;
		}else if ( target.x == (empty.x - 1) && target.y == (empty.y) ) {
			sp.SlidePiece(SliderPiece.SlideDirection.Left);
			empty.x--;
			StartCoroutine("TileSlide" , sp);
			return true;
		} else if ( target.x == (empty.x + 1) && target.y == (empty.y) ) {
			sp.SlidePiece(SliderPiece.SlideDirection.Right);
			empty.x++;
			StartCoroutine("TileSlide" , sp);
			return true;
		}
		else
		{
			return false;
		}
		
	}
	
	IEnumerator TileSlide(Object obj) { 
		SliderPiece sp = (SliderPiece)obj;
		// The piece's cell was already updated by TryMove, so this puts it at its new index and
		// clears the new gap.
		puzzle[sp.GetLocation().X , sp.GetLocation().Y] = sp;
		puzzle[ (int)empty.x , (int)empty.y] = null;
		Vector3 startPos = sp.transform.localPosition;
		Vector3 tarPos = emptyLoc;
		
		SoundManager.Instance.PlayEffect(plateSound);
		
		SlidePieceToTarget sptt = sp.gameObject.AddComponent<SlidePieceToTarget>();
		sptt.Init(startPos , tarPos , slideSpeed);
		// SlidePieceToTarget destroys itself on arrival, and a destroyed component compares equal
		// to null, which ends this poll.
		while(sptt != null)
		{
			yield return new WaitForSeconds(0.1f);
		}
		if ( IsPuzzleSolved())
		{
			Win();
		}
		busy = false;
	}
	
	/// <summary>
	/// Stops the timer, shows the success menu with quest items found here, closes the session and
	/// grants this location's breach item.
	/// </summary>
	public virtual void Win () 
	{
		(HUDBase.Instance as GameHUD).TimerEndGame();
		GameObject Menu = Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject;
		EndGameMenuFS EndGM = Menu.GetComponent<EndGameMenuFS>();
		List<Item> QuestItemsFound = QuestManager.Instance.GetQuestItemsFoundInLocation(myLocation);
		EndGM.OnSuccess(myLocation, "You have solved the puzzle!", QuestItemsFound, string.Empty);
		SlidingPuzzleOver("true");
		SoundManager.Instance.PlayEffect(solvedSound);
		InventoryManager.Instance.AddItem(DefinitionLoader.Instance.GetBreachByLocation(myLocation).id, 1);
	}
	
	/// <summary>
	/// Shows the failure menu and closes the session as unsuccessful.
	/// </summary>
	public virtual void OnTimeExpired()
	{
		GameObject Menu = Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject;
		EndGameMenuFS EndGM = Menu.GetComponent<EndGameMenuFS>();
		EndGM.OnFailure(myLocation, "You did not solve the puzzle in time!", 0);
		SlidingPuzzleOver("false");
	}
	
	public void SlidingPuzzleOver(string success)
	{
		Dictionary<string, string> FlurryDictionary = FlurryDictionaryCreator.createFlurryDictionary();
		FlurryDictionary.Add("success", success);
		if(HUDBase.Instance!=null)
		{
			// Assumes the HUD is a GameHUD when one exists.
			FlurryDictionary.Add("RemainingTime", (HUDBase.Instance as GameHUD).getRemainingTime().ToString());
		}
		UnityVeltavikPlugin.SendGeneralEvent("breach_ended", new object[] { myLocation }, new Dictionary<string, object>() {{"success", success}});
		TapWatcher.endTapWatcher();
		FlurryAndroid.endTimedEvent("breach_session");
		currentlyInSlidingPuzzle = false;
		Debug.Log("Sliding puzzle over, Successful: " + success);
	}
	
	public bool CurrentlyInSlidingPuzzle()
	{
		return currentlyInSlidingPuzzle;
	}
	
	Vector3 GetEmptyPieceLocation() { 
		return mountPoints[ (int)empty.x, (int)empty.y].localPosition;
	}
	
	/// <summary>
	/// Shuffles only by legal setup moves from the solved layout, so every result can be solved.
	/// </summary>
	void RandomizePieces() 
	{
		// Randomizes puzzle
		bool finished = false;
		int lastClicked = -1;
		int curClicked = -1;
		// Early tutorial steps use a fixed three-move shuffle.
		if( (int)TutorialManager.Instance.CurrentTutorialStep <= 51)
		{
			SetupSlideDown();
			SetupSlideRight();
			SetupSlideDown();
		}
		else
		{
			// Makes (width*height)^2 random moves, e.g. 81 on 3x3 or 256 on 4x4.
			for(int k = (int)Mathf.Pow((width * height),2) ; k > 0 ; k--)
			{
				finished = false;
				while(!finished)
				{
					curClicked = Random.Range(0, 4);
					switch(curClicked)
					{
					case 0:
						// lastClicked blocks the move that would undo the previous one, e.g. Down
						// right after Up.
						if( empty.y > 0 && lastClicked != 1)
						{
							SetupSlideUp();
							finished = true;
						}
						break;
					case 1:
						if( empty.y < height-1 && lastClicked != 0 )
						{
							SetupSlideDown();
							finished = true;
						}
						break;
					case 2:
						if( empty.x > 0 && lastClicked != 3)
						{
							SetupSlideLeft();
							finished = true;
						}
						break;
					case 3:
						if( empty.x < width-1 && lastClicked != 2 )
						{
							SetupSlideRight();
							finished = true;
						}
						break;
					}			
				}
				lastClicked = curClicked;
			}
			
			// Walks the gap back to missingPiece, column first and then row.
			while (empty.x < missingPiece.x)
			{
				SetupSlideRight();
			}
			while (empty.x > missingPiece.x)
			{
				SetupSlideLeft();
			}	
			
			while (empty.y < missingPiece.y)
			{
				SetupSlideDown();
			}
			while (empty.y > missingPiece.y)
			{
				SetupSlideUp();
			}	
		}
		// Snaps every piece to the mount for its shuffled cell and skips the gap.
		for(int i = 0 ; i < width ; i++)
		{
			for(int j = 0 ; j < height ; j++)
			{
				if (empty.x == i && empty.y == j)
				{
					continue;
				}
				SliderPiece sp = puzzle[i , j];
				sp.transform.parent = mountPoints[i , j];
				sp.transform.localPosition = Vector3.zero;
				sp.transform.parent = transform;
			}
		}
	}
	
	/// <summary>
	/// Setup moves change the array and logical cells without animation, pulling the neighbour on
	/// the named side into the gap; e.g. with the gap at (0,1), the piece at (1,1) moves to (0,1).
	/// The random shuffle checks bounds before each call.
	/// </summary>
	void SetupSlideRight() {
		puzzle[(int)empty.x,(int)empty.y] = puzzle[(int)empty.x+1,(int)empty.y];
		puzzle[(int)empty.x + 1,(int)empty.y] = null;
		puzzle[(int)empty.x,(int)empty.y].SlidePiece(SliderPiece.SlideDirection.Right);
		empty.x++;
	}
	
	void SetupSlideLeft() {
		puzzle[(int)empty.x ,(int)empty.y] = puzzle[(int)empty.x- 1,(int)empty.y];
		puzzle[(int)empty.x - 1,(int)empty.y] = null;
		puzzle[(int)empty.x,(int)empty.y].SlidePiece(SliderPiece.SlideDirection.Left);
		empty.x--;
	}
	
	void SetupSlideUp() {
		puzzle[(int)empty.x,(int)empty.y] = puzzle[(int)empty.x,(int)empty.y-1];
		puzzle[(int)empty.x,(int)empty.y - 1] = null;
		puzzle[(int)empty.x,(int)empty.y].SlidePiece(SliderPiece.SlideDirection.Up);
		empty.y--;
	}
	
	void SetupSlideDown() {
		puzzle[(int)empty.x,(int)empty.y] = puzzle[(int)empty.x,(int)empty.y+1];
		puzzle[(int)empty.x,(int)empty.y + 1] = null;
		puzzle[(int)empty.x,(int)empty.y].SlidePiece(SliderPiece.SlideDirection.Down);
		empty.y++;
	}
	
	/// <summary>
	/// Skips the gap cell and stops at the first piece not at its target.
	/// </summary>
	bool IsPuzzleSolved() { //Checks if game has been completed
		bool win = true;
		for(int i = 0 ; i < width && win; i++)
		{
			for(int j = 0 ; j < height && win; j++)
			{
				if(empty.x == i && empty.y == j) {
					continue;
				}
				
				win &= puzzle[i , j].IsAtTarget();
			}
		}
		return win;
	}
}
