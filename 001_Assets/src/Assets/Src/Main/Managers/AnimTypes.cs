// The animation types the code names; FAnimDefManager gives them these IDs. Other types (Attack, Sleep,
// HitLeft, Victory, ...) get theirs from FAnimDefManager by name as the data names them.
public static class AnimTypes
{
	public const int Idle = 0;
	public const int Death = 1;
	public const int HitUp = 2;
}
