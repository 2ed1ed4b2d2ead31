using UnityEngine;

// One finger (or the mouse) from press to release, as the touch manager hands it to colliders.
public class FTouch
{
	// Where the touch is now, in stage coordinates: origin at the screen centre, y up.
	public Vector2 Position;

	// Where the touch was when it was pressed.
	public Vector2 StartPosition;

	public FTouch (Vector2 position)
	{
		Position = position;
		StartPosition = position;
	}
}
