using System.Xml;

// A moment in an animation (Time, in seconds from its start) at which the responder does something.
//  In the anim defs: <Sound Time=".." Name="SoundSet"/>, <Attack Time=".."/>, <Spawn Time=".." .../>,
//  <CallMethod Time=".." Name="Method" .../>.
public class FAnimTag
{
    protected AnimTagTypes mTagType;
    protected float mTime;

    public FAnimTag(AnimTagTypes tagType)
    {
        mTagType = tagType;
    }

    public AnimTagTypes TagType { get { return mTagType; } }
    public float Time { get { return mTime; } }

    public virtual bool LoadXml(XmlElement root)
    {
        mTime = root.GetAttrib("Time", 0f);
        return true;
    }

    // The tag for the element's name, loaded; null for an unknown element or one that does not load.
    public static FAnimTag CreateFromXmlNode(XmlElement root)
    {
        FAnimTag tag;
        switch (root.Name)
        {
            case "Sound": tag = new FAnimTagSound(); break;
            case "Attack": tag = new FAnimTag(AnimTagTypes.Attack); break;
            case "Spawn": tag = new FAnimTagSpawn(); break;
            case "CallMethod": tag = new FAnimTagCallMethod(); break;
            default: return null;
        }
        return tag.LoadXml(root) ? tag : null;
    }
}
