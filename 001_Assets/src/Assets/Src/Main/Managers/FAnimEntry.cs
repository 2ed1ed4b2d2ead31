using System.Collections.Generic;
using System.Xml;

// One animation of a model: the clip's Name, the type it plays for, and its tags in time order.
//  <Anim Type="Attack" Name="Attack01"> tags (see FAnimTag) </Anim>
public class FAnimEntry
{
	public string Name { get; set; }
	public int TypeID { get; set; }
	public List<FAnimTag> Tags { get; protected set; }

	public FAnimEntry()
	{
		Tags = new List<FAnimTag>();
	}

	public bool LoadXml( XmlElement root )
	{
		Name = root.GetAttrib( "Name" );
		string type = root.GetAttrib( "Type", Name );
		if ( string.IsNullOrEmpty( Name ) || string.IsNullOrEmpty( type ) ) { return false; }
		TypeID = FAnimDefManager.GetOrCreateAnimTypeID( type );

		foreach ( XmlNode node in root.ChildNodes )
		{
			XmlElement element = node as XmlElement;
			if ( element == null ) { continue; }

			FAnimTag tag = FAnimTag.CreateFromXmlNode( element );
			if ( tag != null ) { Tags.Add( tag ); }
		}
		Tags.Sort( ( a, b ) => a.Time.CompareTo( b.Time ) );
		return true;
	}
}
