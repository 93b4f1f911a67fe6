/*
 * Drives a spawned character. Two coroutines started together poll until the child model's
 * animations and its slantX/slantZ pivots exist, then play the default clip and mark slanting
 * ready. For walkers, PacingCycle loops forever through walk forward, turn, idle, turn, then the
 * same steps walking back, each step awaited before the next. Update tilts the pivots through
 * Slant only while isWalker and slantingReady are both true, and Turn and Walk switch isWalker off
 * and on, so the tilt follows the character only while it walks.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpawnPointConfiguration : MonoBehaviour {
    /// <summary>
    /// Turn and Idle pick from these at random with Random.Range(0, Length), so the array needs at
    /// least one entry before either of them runs.
    /// </summary>
    public SpawnableAnimation[] idleAnimations;
    /// <summary>
    /// Seconds that Walk waits, and also the clip time a backward walk starts from, so it should
    /// match the travel length of the translate clip.
    /// </summary>
    public float totalTranslateTime;
    public SpawnableAnimation defaultAnimation;
    public bool isWalker;
    
    private string walkAnimationName = "run";
    private string translateAnimationName = "translate";
    private float pollPeriod = 0.1f;
    /// <summary>
    /// Gates both Update and PacingCycle; it is set only after both pivots are found, because Slant
    /// and Turn dereference them.
    /// </summary>
    private bool slantingReady;

    private Transform rotationPointX;
    private Transform rotationPointZ;

    private Animation translationAnim;
    private Animation idleAnim;
    private float translateTime;
    
    private Pathfinder pf;
    
    
	private void Start () {
        StartCoroutine(this.SlantWhenReady());
        StartCoroutine(this.PlayWhenReady());
    }
    
    private void Update()
	{
        if(this.isWalker && slantingReady)
            this.Slant();
    }
    #region Animation
    /// <summary>
    /// Polls every pollPeriod for Animation components. The idle and translate clips may sit on
    /// different components, and the references found are kept across passes, so the loop ends only
    /// when both are non-null.
    /// </summary>
    IEnumerator PlayWhenReady() {
        Animation[] anims = null;
        while (anims == null || anims.Length == 0) {
            yield return new WaitForSeconds(this.pollPeriod);
            anims = this.GetComponentsInChildren<Animation>();
            foreach (Animation anim in anims) {
                // Indexing an Animation by name gives null when it has no clip of that name, which
                // is how each component is tested.
                if (anim[this.defaultAnimation.ToString()] != null) {
                    anim.Play(this.defaultAnimation.ToString());
                    this.idleAnim = anim;
                } 
                if (anim[this.translateAnimationName] != null) {
                    this.translationAnim = anim;
                }
            }
            // Clearing anims forces another pass while either clip is still missing.
            if (idleAnim == null || translationAnim == null) {
                anims = null;
            }
        }
        
        if (this.isWalker && this.idleAnim != null && this.translationAnim != null) {
            StartCoroutine(this.PacingCycle());
        } else if (this.isWalker && anims != null) {
            Debug.LogWarning("Walking spawnable has animation problems!");
        }
    }
    
    /// <summary>
    /// Waits for the pivots first, because Turn rotates a child of rotationPointZ.
    /// </summary>
    IEnumerator PacingCycle() {
        
        while (!this.slantingReady) {
            yield return new WaitForSeconds(0.1f);
        }
        
        // The two Turn calls around each Idle add 180 degrees in total, so the character faces the
        // other way before walking back.
        while (true) {
            yield return StartCoroutine(this.Walk(true));
            yield return StartCoroutine(this.Turn());
            yield return StartCoroutine(this.Idle());
            yield return StartCoroutine(this.Turn());

            yield return StartCoroutine(this.Walk(false));
            yield return StartCoroutine(this.Turn());
            yield return StartCoroutine(this.Idle());
            yield return StartCoroutine(this.Turn());
        }
    }
    
    
    #endregion
    /// <summary>
    /// Polls until the player exists, then until some direct child has a slantX child that itself
    /// has a slantZ child. The loop stops at the first child that has a slantX.
    /// </summary>
    IEnumerator SlantWhenReady() {
        while (PlayerCharacter.Instance == null)
            yield return new WaitForSeconds(this.pollPeriod);

        if(PlayerCharacter.Instance != null)
        {
            pf = PlayerCharacter.Instance.GetComponent<Pathfinder>();
            while (this.transform.childCount == 0 || (this.rotationPointX == null || this.rotationPointZ == null)) {
                yield return new WaitForSeconds(this.pollPeriod);
            
                if (this.transform.childCount > 0) {
                    foreach (Transform child in this.transform) {
                        this.rotationPointX = child.Find("slantX");
                        if (this.rotationPointX != null) {
                            break;
                        }
                    }
                    if (rotationPointX != null) {
                        this.rotationPointZ = this.rotationPointX.Find("slantZ");
                    }
                }
            }
            // Copies the player's scale so the character matches it.
            this.transform.localScale = PlayerCharacter.Instance.transform.localScale;
            slantingReady = true;
            Slant();
        }
    }
    
    /// <summary>
    /// Turn the npc an arbitrary number of degrees. This isn't ideal.
    /// </summary>
    /// <returns>The turn.</returns>
    IEnumerator Turn(int deg = 90) {
        // Clearing isWalker stops the per-frame Slant while the character turns in place.
        this.isWalker = false;
        string animToPlay = this.idleAnimations[UnityEngine.Random.Range(0, this.idleAnimations.Length)].ToString();
        this.idleAnim.CrossFade(animToPlay, 0.2f);
        
        Transform turnPoint = this.rotationPointZ.GetChild(0).transform;
        Vector3 currentRotation = turnPoint.localEulerAngles;
        
        int i = 0;
        // Adds one degree per frame, so the default 90 degrees takes 90 frames, about 1.5 seconds
        // at 60 fps; a deg of zero or less does nothing.
        while (i < deg) {
            currentRotation.y += 1;
            turnPoint.localEulerAngles = currentRotation;
            
            yield return null;
            ++i;
        }
    }
    
    /// <summary>
    /// Walk the looping animation forward/backward. Then returns.
    /// </summary>
    /// <param name="isForward">Is forward.</param>
    IEnumerator Walk(bool isForward) {
        this.isWalker = true;
        // Backward walks start at the end of the clip and play at speed -1, so the translation
        // runs in reverse back to its start.
        float speed = isForward ? 1.0f : -1.0f;
        float initTime = isForward ? 0.0f : totalTranslateTime;
        
        this.idleAnim.CrossFade(this.walkAnimationName, 0.2f);

        translationAnim.Play(translateAnimationName);
        translationAnim[this.translateAnimationName].time = initTime;
        translationAnim[this.translateAnimationName].speed = speed;
        
        yield return new WaitForSeconds(totalTranslateTime);
        
        // Speed 0 freezes the translation wherever it reached, holding the position through the
        // following Turn and Idle.
        translationAnim[this.translateAnimationName].speed = 0.0f;
    }
    
    /// <summary>
    /// Idles for just long enough for one animation to play.
    /// </summary>
    IEnumerator Idle() {
        string currentIdle = this.idleAnimations[UnityEngine.Random.Range(0, this.idleAnimations.Length)].ToString();
        this.idleAnim.CrossFade(currentIdle, 0.2f);
        // Waits one full length of the chosen clip at normal speed.
        yield return new WaitForSeconds(idleAnim[currentIdle].length);
    }
    
    private void Slant() {
        // Keeps only each pivot's Y rotation, so the tilts set below replace rather than add to
        // the previous frame's tilt.
        this.rotationPointZ.localEulerAngles = new Vector3(0, this.rotationPointZ.localEulerAngles.y, 0);
        this.rotationPointX.localEulerAngles = new Vector3(0, this.rotationPointX.localEulerAngles.y, 0);

        // Linear interpolation with no clamping, so positions outside the range extrapolate.
        // Example: minPointZ 0, maxPointZ 100, z 25 gives a weight of 0.25; with angles 10 and 30
        // the degree is 15.
        float weightX = (this.transform.GetChild(0).position.z - this.pf.minPointZ) / (this.pf.maxPointZ - this.pf.minPointZ);
        float degree = (pf.maxZPointXAngle - pf.minZPointXAngle) * weightX + pf.minZPointXAngle;

        // Splits the tilt between the X and Z axes by this object's yaw. At yaw 0 the whole
        // -degree goes to X; at yaw 90 it goes to Z.
        float cosAngle = Mathf.Cos(Mathf.Deg2Rad * this.transform.localEulerAngles.y);
        float sinAngle = Mathf.Sin(Mathf.Deg2Rad * this.transform.localEulerAngles.y);
        this.rotationPointZ.localEulerAngles = new Vector3(degree * cosAngle * -1.0f, this.rotationPointZ.localEulerAngles.y, degree * sinAngle * -1.0f);

        // Same interpolation along world X. At yaw 0 the tilt is -degree2 on Z; at yaw 90 it is
        // +degree2 on X.
        float weightZ = (this.transform.GetChild(0).position.x - this.pf.minPointX) / (this.pf.maxPointX - this.pf.minPointX);
        float degree2 = (pf.maxXPointZAngle - pf.minXPointZAngle) * weightZ  + pf.minXPointZAngle;
        float sinAngle2 = Mathf.Sin(Mathf.Deg2Rad * this.transform.localEulerAngles.y);
        float cosAngle2 = Mathf.Cos(Mathf.Deg2Rad * this.transform.localEulerAngles.y);
        this.rotationPointX.localEulerAngles = new Vector3(degree2 * sinAngle2 , this.rotationPointX.localEulerAngles.y, -degree2 * cosAngle2);
    }

    private void OnDrawGizmos()
    {
        string n = transform.parent.name.ToLower();
        // The parent name is lowercased and checked in order, so the first match among ally, enemy
        // and people picks the colour.
        if(n.Contains("ally"))
            Gizmos.color = Color.magenta;
        else if(n.Contains("enemy"))
            Gizmos.color = Color.red;
        else if(n.Contains("people"))
            Gizmos.color = Color.Lerp(Color.red, Color.yellow, .5f);
        else
            Gizmos.color = Color.white;

        Gizmos.DrawWireSphere(transform.position, 5);
        Gizmos.DrawRay(transform.position+transform.right*4f, transform.forward*8);
        Gizmos.DrawRay(transform.position-transform.right*4f, transform.forward*8);
        Vector3 p = transform.position+transform.forward*12f;
        Gizmos.DrawLine(p, p+(transform.right*4)-(transform.forward*4));
        Gizmos.DrawLine(p, p-(transform.right*4)-(transform.forward*4));
        if(isWalker){
            int stripes = 8;
            Vector3 end = transform.position+transform.forward*4f;
            // Draws eight chevrons four units apart, from 4 to 32 units forward, to mark walkers.
            while(stripes-- > 0){
                Gizmos.DrawLine(end, end+(transform.right*4)-(transform.forward*4));
                Gizmos.DrawLine(end, end-(transform.right*4)-(transform.forward*4));
                end += transform.forward*4f;
            }
        }
    }
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, 4);
    }
}
