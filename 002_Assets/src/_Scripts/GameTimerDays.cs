/*
 * Counts a time value down to a target and shows it as days, hours and minutes on up to six
 * renderers by scrolling each texture vertically, one tenth of the texture per digit. SetGameTime
 * loads the seconds and snaps the digit offsets, and StartClock and StopClock gate Update. Update
 * adds frame time and, when the remaining seconds reach endTime, stops the clock and messages the
 * sender. LateUpdate eases each offset toward its current digit. FaePauseTimer freezes the count
 * through a coroutine that shares faePowerElapsedTime with Update.
 */
using UnityEngine;
using System.Collections;

public class GameTimerDays : MonoBehaviour {
    public Renderer minutes;
    public Renderer minutes10;
    public Renderer hours;
    public Renderer hours10;
    public Renderer days;
    public Renderer days10;
    /// <summary>
    /// Each digit is a tenth of the texture height; the same value also sets the easing rate in
    /// LateUpdate.
    /// </summary>
    private const float scrollSpeed = 10.0f;

    private float clockTime = 0;
    private float elapsedTime = 0;
    private float faePowerElapsedTime = 0;
    /// <summary>
    /// Remaining whole seconds, rounded up: with clockTime 90, elapsed 0.2 gives 90 and elapsed 1.0
    /// gives 89.
    /// </summary>
    private int intTime = 0;

    private bool timeWasSet = false;
    private bool timeExpired = false;

    private bool clockRunning = false;
    private bool faePowerPaused = false;

    private float targetMinutes;
    private float targetMinutes10;
    private float targetHours;
    private float targetHours10;
    private float targetDays;
    private float targetDays10;

    private int lastIntTime = 1;

    private GameObject senderObj;
    private int endTime;

    public void SetGameTime(float val, GameObject sender, int timeToEndAt = 0)
    {
        clockTime = val;
        elapsedTime = 0;
        intTime = (int)Mathf.Ceil(clockTime - elapsedTime);

        timeWasSet = true;

        senderObj = sender;
        // Offsets are negative so higher digits scroll down the texture. For intTime 93784, days
        // gives 93784/86400 = 1, so -0.1. Hours gives 93784/3600 = 26, then 26 % 24 = 2, so -0.2.
        // Minutes gives 93784/60 = 1563, so the ones digit is 3 and 1563 % 60 = 3 puts 0 in the
        // tens.
        targetDays = -(intTime / 86400 % 10) / scrollSpeed;
        targetDays10 = -(intTime / 86400 % 100 / 10) / scrollSpeed;
        targetHours = -(intTime / 3600 % 24 % 10) / scrollSpeed;
        targetHours10 = -(intTime / 3600 % 24 / 10) / scrollSpeed;
        targetMinutes = -(intTime / 60 % 10) / scrollSpeed;
        targetMinutes10 = -(intTime / 60 % 60 / 10) / scrollSpeed;

        // Expiry fires once intTime drops to or below this, which defaults to 0.
        endTime = timeToEndAt;
    }

    public void StartClock()
    {
        clockRunning = true;
        intTime = (int)Mathf.Ceil(clockTime - elapsedTime);
        timeWasSet = true;
    }

    public void StopClock()
    {
        clockRunning = false;
    }

    public void AdjustElapsedTime(float time)
    {
        elapsedTime += time;
    }

    public void OnTimeExpired()
    {
        StopClock();
        timeExpired = true;
    }

    public bool IsPaused()
    {
        return !clockRunning;
    }

    // Update is called once per frame
    void Update()
    {
        // While a fae pause is active and the clock runs, frame time goes to faePowerElapsedTime
        // instead, so the displayed time holds still. If the clock is stopped, neither counter
        // advances.
        if (clockRunning && !faePowerPaused)
        {
            elapsedTime += Time.deltaTime;
        }
        else if (faePowerPaused && clockRunning)
        {
            faePowerElapsedTime += Time.deltaTime;
        }
        intTime = (int)Mathf.Ceil(clockTime - elapsedTime);
        // timeExpired makes this fire only once. timeWasSet keeps the initial intTime of 0 from
        // counting as expired before any time is set.
        if (intTime <= endTime && timeWasSet && !timeExpired)
        {
            OnTimeExpired();
            if (senderObj != null)
            {
                // DontRequireReceiver lets a sender without an OnTimeExpired method receive this
                // without an error.
                senderObj.SendMessage("OnTimeExpired", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void LateUpdate()
    {
        if (lastIntTime != intTime)
        {
            // When the previous second was a multiple of 600, each offset still near zero is
            // pushed down by a whole texture. The cascade goes only as far as each lower offset
            // was near zero, and the lerps below then ease from there.
            if (lastIntTime % 600 == 0)
            {
                if (targetMinutes > -0.05f)
                {
                    targetMinutes--;
                    if (targetMinutes10 > -0.05f)
                    {
                        targetMinutes10--;
                        if (targetHours > -0.05f)
                        {
                            targetHours--;
                            if (targetHours10 > -0.05f)
                            {
                                targetHours10--;
                                if (targetDays > -0.05f)
                                {
                                    targetDays--;
                                    if (targetDays10 > -0.05f)
                                    {
                                        targetDays10--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        lastIntTime = intTime;

        // Lerp with t = deltaTime * 10 closes about a sixth of the gap per frame at 60 fps.
        // Mathf.Lerp clamps t to 1, so a frame of 0.1 s or longer snaps straight to the digit.
        targetHours = Mathf.Lerp(targetHours, -(intTime / 3600 % 24 % 10) / scrollSpeed, Time.deltaTime * scrollSpeed);
        targetHours10 = Mathf.Lerp(targetHours10, -(intTime / 3600 % 24 / 10) / scrollSpeed, Time.deltaTime * scrollSpeed);
        targetMinutes = Mathf.Lerp(targetMinutes, -(intTime / 60 % 10) / scrollSpeed, Time.deltaTime * scrollSpeed);
        targetMinutes10 = Mathf.Lerp(targetMinutes10, -(intTime / 60 % 60 / 10) / scrollSpeed, Time.deltaTime * scrollSpeed);
        targetDays = Mathf.Lerp(targetDays, -(intTime / 86400 % 10) / scrollSpeed, Time.deltaTime * scrollSpeed);
        targetDays10 = Mathf.Lerp(targetDays10, -(intTime / 86400 % 100 / 10) / scrollSpeed, Time.deltaTime * scrollSpeed);

        // Each renderer is optional, so any subset of digits can be shown.
        if (hours != null)
        {
            hours.material.mainTextureOffset = new Vector2(hours.material.mainTextureOffset.x, targetHours);
        }
        if (hours10 != null)
        {
            hours10.material.mainTextureOffset = new Vector2(hours10.material.mainTextureOffset.x, targetHours10);
        }
        if (minutes != null)
        {
            minutes.material.mainTextureOffset = new Vector2(minutes.material.mainTextureOffset.x, targetMinutes);
        }
        if (minutes10 != null)
        {
            minutes10.material.mainTextureOffset = new Vector2(minutes10.material.mainTextureOffset.x, targetMinutes10);
        }
        if (days != null)
        {
            days.material.mainTextureOffset = new Vector2(days.material.mainTextureOffset.x, targetDays);
        }
        if (days10 != null)
        {
            days10.material.mainTextureOffset = new Vector2(days10.material.mainTextureOffset.x, targetDays10);
        }
    }

    public int GetElapsedTime()
    {
        // Seconds counted so far, with clockTime truncated to an int.
        return (int)clockTime - intTime;
    }

    public void FaePauseTimer(float duration)
    {
        // Stopping the named coroutine first makes a new pause restart the duration instead of
        // running two countdowns.
        StopCoroutine("FaePowerCountdown");
        StartCoroutine("FaePowerCountdown", duration);
    }

    IEnumerator FaePowerCountdown(float duration)
    {
        faePowerElapsedTime = 0;
        faePowerPaused = true;
        while (faePowerElapsedTime < duration)
        {
            // Waits for the remaining duration, then checks again. faePowerElapsedTime grows only
            // while the clock runs, so time spent stopped extends the pause.
            float earliestPossibleClearTime = Mathf.Max(0, duration - faePowerElapsedTime);
            yield return new WaitForSeconds(earliestPossibleClearTime);
        }

        faePowerPaused = false;
    }

    public float GetRemainingTime()
    {
        // Returns the rounded-up whole seconds, not the exact remaining fraction.
        return (float)intTime;
    }
}
