using System.Collections.Generic;
using System.Reflection;
using System.Xml;

// The anim defs (Resources/Data/AnimDefs: <AnimDefs> <AnimDef Name=".."> ... </AnimDef> ... </AnimDefs>) and
//  the IDs of the animation types, given out by name: AnimTypes' names first, with their values.
public class FAnimDefManager
{
	public const string cAnimDefsFile = "Data/AnimDefs";

	protected static Dictionary<string, FAnimDef> mAnimDefs = new Dictionary<string, FAnimDef>();
	protected static Dictionary<string, int> mAnimTypeIDs = new Dictionary<string, int>();
	protected static int mNextAnimTypeID = 0;

	static FAnimDefManager()
	{
		foreach ( FieldInfo field in typeof( AnimTypes ).GetFields( BindingFlags.Public | BindingFlags.Static ) )
		{
			int id = (int)field.GetValue( null );
			mAnimTypeIDs[ field.Name ] = id;
			if ( id >= mNextAnimTypeID ) { mNextAnimTypeID = id + 1; }
		}
	}

	public static void Init()
	{
		mAnimDefs.Clear();
		XmlElement root = FUtil.LoadXmlAsset( cAnimDefsFile );
		if ( root == null ) { return; }

		foreach ( XmlNode node in root.ChildNodes )
		{
			XmlElement element = node as XmlElement;
			if ( element == null ) { continue; }

			FAnimDef animDef = new FAnimDef();
			if ( animDef.LoadXml( element ) )
			{
				mAnimDefs[ animDef.Name ] = animDef;
			}
		}
	}

	public static FAnimDef GetAnimDef( string name )
	{
		FAnimDef animDef;
		if ( name != null && mAnimDefs.TryGetValue( name, out animDef ) ) { return animDef; }
		return null;
	}

	// The type's ID, or -1 when no anim def or code has named it.
	public static int GetAnimTypeID( string name )
	{
		int id;
		if ( name != null && mAnimTypeIDs.TryGetValue( name, out id ) ) { return id; }
		return -1;
	}

	public static int GetOrCreateAnimTypeID( string name )
	{
		int id = GetAnimTypeID( name );
		if ( id < 0 )
		{
			id = mNextAnimTypeID++;
			mAnimTypeIDs.Add( name, id );
		}
		return id;
	}
}
