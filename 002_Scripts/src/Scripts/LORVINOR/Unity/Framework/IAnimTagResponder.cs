// Whatever plays an animation and acts on its tags as they come.
public interface IAnimTagResponder
{
    void FireTag(FAnimTag tag);
}
