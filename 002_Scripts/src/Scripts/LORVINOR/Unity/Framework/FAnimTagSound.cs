/*
 * Loads a Sound tag by reading the base time and then the sound set name, and the load fails when
 * the name is missing or empty.
 */
using System.Xml;

// Plays a sound set: <Sound Time=".." Name="SoundSet"/>
public class FAnimTagSound : FAnimTag
{
    protected string mSoundSetName;

    public FAnimTagSound() : base(AnimTagTypes.Sound) {}

    public string SoundSetName { get { return mSoundSetName; } }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mSoundSetName = root.GetAttrib("Name");
        return !string.IsNullOrEmpty(mSoundSetName);
    }
}
