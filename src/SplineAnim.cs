/// <summary>
/// Spline dummy
/// Version 1.1
/// </summary>
[System.Serializable]
public class SplineAnim {

	//----------Own----------

	public AnimationProxy positionDummy;
	public AnimationProxy rotationDummy;
}
