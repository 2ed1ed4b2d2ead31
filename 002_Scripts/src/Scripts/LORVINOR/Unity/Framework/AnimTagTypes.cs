// What an animation tag does when its time in the animation comes (FItem.FireTag).
public enum AnimTagTypes
{
    Sound,
    Attack,
    Spawn,
    CallMethod,
}
