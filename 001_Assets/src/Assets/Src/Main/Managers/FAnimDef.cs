using System.Collections.Generic;
using System.Xml;

// The animations of one model, by type: <AnimDef Name="Villager"> <Anim .../> ... </AnimDef>
//  A type with several entries plays one of them, picked at random.
public class FAnimDef
{
	protected Dictionary<int, List<FAnimEntry>> mEntries = new Dictionary<int, List<FAnimEntry>>();

	public string Name { get; protected set; }

	public bool LoadXml( XmlElement root )
	{
		Name = root.GetAttrib( "Name" );
		if ( string.IsNullOrEmpty( Name ) ) { return false; }

		foreach ( XmlNode node in root.ChildNodes )
		{
			XmlElement element = node as XmlElement;
			if ( element == null || element.Name != "Anim" ) { continue; }

			FAnimEntry entry = new FAnimEntry();
			if ( !entry.LoadXml( element ) ) { continue; }

			List<FAnimEntry> entries;
			if ( !mEntries.TryGetValue( entry.TypeID, out entries ) )
			{
				entries = new List<FAnimEntry>();
				mEntries.Add( entry.TypeID, entries );
			}
			entries.Add( entry );
		}
		return true;
	}

	public bool HasAnim( int animTypeID )
	{
		return mEntries.ContainsKey( animTypeID );
	}

	// One of the entries for the type, or null when the model has none.
	public FAnimEntry SelectForType( int animTypeID )
	{
		List<FAnimEntry> entries;
		if ( !mEntries.TryGetValue( animTypeID, out entries ) ) { return null; }
		return entries[ FRandom.Generic.RangeIntExclusive( 0, entries.Count ) ];
	}
}
