/*
 * Emulates a single iPhone touch from the left mouse button by writing into the static iPhoneInput
 * state. The constructor must run first: it allocates the one-element touches array, marks the
 * touch idle (Canceled with touchCount 0), and sets landscape-left with multitouch off. Each
 * Emulate call reads the mouse and moves a phase machine one step: Canceled, Began, Stationary or
 * Moved, Ended, then back to Canceled. timeDelta holds the Time.time of the touch's last change.
 */
using UnityEngine;

public class InputEmulator
{
  Vector2 pSpeed;
  Vector3 pLastPos;

	public InputEmulator()
  {
    iPhoneInput.touches = new iPhoneTouch[1];
    
    iPhoneInput.touches[0].fingerId = 0;
    iPhoneInput.touches[0].position = Input.mousePosition;
    iPhoneInput.touches[0].prevPosition = Input.mousePosition;
    iPhoneInput.touches[0].deltaPosition = new Vector2(0f, 0f);
    iPhoneInput.touches[0].timeDelta = Time.time;
    iPhoneInput.touches[0].tapCount = 0;
    iPhoneInput.touches[0].phase = iPhoneTouchPhase.Canceled;
    iPhoneInput.touchCount = 0;

    iPhoneInput.multiTouchEnabled = false;
    iPhoneInput.orientation = iPhoneOrientation.LandscapeLeft;
  }

  /// <summary>
  /// Forces the touch back to idle. It indexes touches[0], so the constructor must have run before
  /// this.
  /// </summary>
  public static void ResetTouch()
  {
    iPhoneInput.touches[0].timeDelta = Time.time;
    iPhoneInput.touches[0].phase = iPhoneTouchPhase.Canceled;
    iPhoneInput.touchCount = 0;
  }

  public void Emulate()
  {
    Vector2 posNow = Input.mousePosition;

    switch(iPhoneInput.touches[0].phase)
    {
      // Canceled is the idle state; a press starts a new touch at the cursor with zero delta and
      // sets touchCount to 1.
      case iPhoneTouchPhase.Canceled:
        if( Input.GetMouseButtonDown( 0 ) ) // On mouse down
        {
          iPhoneInput.touches[0].fingerId = 0;
          iPhoneInput.touches[0].position = posNow;
          iPhoneInput.touches[0].prevPosition = posNow;
          iPhoneInput.touches[0].deltaPosition = new Vector2(0f, 0f);
          iPhoneInput.touches[0].timeDelta = Time.time;
          iPhoneInput.touches[0].tapCount = 0;
          iPhoneInput.touches[0].phase = iPhoneTouchPhase.Began;

          iPhoneInput.touchCount = 1;
        }
      break;

      // Began lasts exactly one call before becoming Stationary, even if the mouse moved, or
      // Ended if the button was released in that call.
      case iPhoneTouchPhase.Began:
        iPhoneInput.touches[0].timeDelta = Time.time;
        iPhoneInput.touches[0].phase = Input.GetMouseButtonUp( 0 ) ? iPhoneTouchPhase.Ended : iPhoneTouchPhase.Stationary;
      break;

      case iPhoneTouchPhase.Stationary:
        // The delta is measured from the last stored position: going from (100, 50) to a cursor at
        // (110, 45) gives (10, -5).
        if(iPhoneInput.touches[0].position != posNow) // Touch is moved
        {
          iPhoneInput.touches[0].deltaPosition.x = posNow.x - iPhoneInput.touches[0].position.x;
          iPhoneInput.touches[0].deltaPosition.y = posNow.y - iPhoneInput.touches[0].position.y;
          iPhoneInput.touches[0].prevPosition = iPhoneInput.touches[0].position;
          iPhoneInput.touches[0].position = posNow;
          iPhoneInput.touches[0].timeDelta = Time.time;
          iPhoneInput.touches[0].phase = iPhoneTouchPhase.Moved;
        }

        // Checked after the move, so a release in the same call replaces Moved with Ended and
        // keeps the new position.
        if( Input.GetMouseButtonUp( 0 ) ) // On mouse up
        {
          iPhoneInput.touches[0].timeDelta = Time.time;
          iPhoneInput.touches[0].phase = iPhoneTouchPhase.Ended;
        }
      break;

      case iPhoneTouchPhase.Moved:
        if(iPhoneInput.touches[0].position != posNow) // Touch is moved
        {
          iPhoneInput.touches[0].deltaPosition.x = posNow.x - iPhoneInput.touches[0].position.x;
          iPhoneInput.touches[0].deltaPosition.y = posNow.y - iPhoneInput.touches[0].position.y;
          iPhoneInput.touches[0].prevPosition = iPhoneInput.touches[0].position;
          iPhoneInput.touches[0].position = posNow;
          iPhoneInput.touches[0].timeDelta = Time.time;
        }
        else
        {
          // When the cursor has not moved, the delta is zeroed and the touch drops back to
          // Stationary.
          iPhoneInput.touches[0].prevPosition = iPhoneInput.touches[0].position;
          iPhoneInput.touches[0].deltaPosition = new Vector2(0f, 0f);
          iPhoneInput.touches[0].timeDelta = Time.time;
          iPhoneInput.touches[0].phase = iPhoneTouchPhase.Stationary;
        }

        if( Input.GetMouseButtonUp( 0 ) ) // On mouse up
        {
          iPhoneInput.touches[0].timeDelta = Time.time;
          iPhoneInput.touches[0].phase = iPhoneTouchPhase.Ended;
        }
      break;

      // Ended is reported for exactly one call, then the touch returns to idle and touchCount to
      // 0.
      case iPhoneTouchPhase.Ended:
        iPhoneInput.touches[0].timeDelta = Time.time;
        iPhoneInput.touches[0].phase = iPhoneTouchPhase.Canceled;
        iPhoneInput.touchCount = 0;
      break;
    }
  }
}
