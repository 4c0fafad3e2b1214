using UnityEngine;

/// <summary>
/// Single-touch state filled by InputEmulator.
/// </summary>
public static class iPhoneInput
{
  public static iPhoneTouch[] touches = null;     // Array of current states of all touches on the screen
  public static int touchCount = 0;               // Number of touches currently on the screen
  public static bool multiTouchEnabled = false;   // Are multi touches enabled?
  public static iPhoneOrientation orientation;    // iPhone orientation

  public static iPhoneTouch GetTouch( int index )
  {
    // Always returns the one emulated touch whatever the index.
    return touches[ 0 ];
  }
}
