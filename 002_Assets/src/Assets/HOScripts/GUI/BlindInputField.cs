using UnityEngine;
using System.Collections;

	public class BlindInputField : MonoBehaviour
	{
		TouchScreenKeyboard keyboard;
		public string placeholderString;
		public string actualString;
		public bool emailField = false;
		public int maxLength = 30;
		private bool isGrabbingInput;
		

		// Use this for initialization
		void Start ()
		{
			isGrabbingInput = false;
		}
		
		/// <summary>
		/// Input starts only when the clicked button has this object's name and no keyboard session
		/// is open, so repeated taps while typing do not open a second keyboard.
		/// </summary>
		void OnGUIButtonClicked(GUIButton b)
		{
			if (b.name == name && keyboard == null && !isGrabbingInput)
			{
				SendMessageUpwards("OnBlindInputFieldStarted", this, SendMessageOptions.DontRequireReceiver);
				actualString = string.Empty;
				StartCoroutine(grabInput());
			}
		}
		
		IEnumerator grabInput()
		{
			//to create another field type see http://answers.unity3d.com/questions/15419/on-ios-what-would-you-need-to-use-to-display-a-nu.html
			if(emailField)
			{
				keyboard = TouchScreenKeyboard.Open(actualString, TouchScreenKeyboardType.EmailAddress, false, false, false, false, placeholderString);	
			}
			else
			{
				keyboard = TouchScreenKeyboard.Open(actualString, TouchScreenKeyboardType.Default, false, false, false, false, placeholderString);
			}
			//To make sure we don't pick up any button pushes from the keyboard experince...
			GUIController.Instance.IsActive = false;
			isGrabbingInput = true;
			
			// For the first second the loop keeps running even if the keyboard reports not
			// visible, because visibility can lag behind Open.
			float checkForInvisibleStartTime = Time.realtimeSinceStartup + 1f;

			Debug.Log("Keyboard started");

			do
			{
				actualString = keyboard.text;
				// Clamp to maxLength and write the clamped text back to the keyboard, so the
				// on-screen text stops growing too. With maxLength 30, 35 typed characters keep
				// the first 30.
				actualString = keyboard.text.Length > maxLength ? keyboard.text.Substring(0, maxLength) : keyboard.text;
				keyboard.text = actualString;
				bool wasVisible = TouchScreenKeyboard.visible;
				
				//Constantly wait for input from the keyboard - fast with this one
				yield return new WaitForSeconds(0.1f);
				
				if (wasVisible && !TouchScreenKeyboard.visible)
				{
					// For whatever reason, the keyboard was visible at some point,
					// but no longer visible.  Possibly Apple's callback is too slow
					// and we somehow missed the invisible event.  If so, reset the
					// TouchScreenKeyboard.visible check time back up.  If we exceed
					// that time, exit.
					Debug.Log("Resetting keyboard time out");
					checkForInvisibleStartTime = Time.realtimeSinceStartup + 2f;
				}
				
			}
			while(!keyboard.done && (Time.realtimeSinceStartup < checkForInvisibleStartTime || TouchScreenKeyboard.visible));
			Debug.Log("Keyboard finished");

			Debug.Log("keyboard.done = " + keyboard.done);
			Debug.Log("TouchScreenKeyboard.visible = " + TouchScreenKeyboard.visible);

			// The GUI is re-enabled and the flag cleared before listeners are told, so a listener
			// may start new input straight away.
			GUIController.Instance.IsActive = true;
			isGrabbingInput = false;
			
			//Send our string to the listen function
			SendMessageUpwards("OnBlindInputFieldChanged", this, SendMessageOptions.DontRequireReceiver);
			SendMessageUpwards("OnBlindInputFieldComplete", this, SendMessageOptions.DontRequireReceiver);
			// This is cleared last; OnGUIButtonClicked needs it null before it will open the
			// keyboard again.
			keyboard = null;
		}
	}
