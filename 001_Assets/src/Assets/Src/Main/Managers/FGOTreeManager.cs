/*
 * Builds configured game-object trees from named recipes. InitUnits registers each recipe as a
 * delegate in mBuilders, and Build runs one recipe for a given item. While a recipe runs, helpers
 * such as Base, SkinnedAttachment, Anchor and TransformColor1 write into shared static fields
 * (mTempTreeInstance, mTempItem, mDefaultMeshName and three lists of pending edits) instead of
 * taking an instance to work on. After the recipe returns, Build applies the queued texture,
 * material and color edits to the loaded hierarchy, schedules the first animation for the end of
 * the frame, clears the shared state and returns the instance. Because of that shared state, the
 * helpers only work inside a recipe invoked by Build, and one Build must finish before another
 * starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class FGOTreeManager
{
	/// <summary>
	/// Recipes keyed by name. Define uses Dictionary.Add, so registering the same name twice throws
	/// ArgumentException; GetBuilder is the lookup that tolerates unknown names.
	/// </summary>
	public static Dictionary<string, FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();

	/// <summary>
	/// Instance being filled by the recipe that Build is running, and null outside Build. Base,
	/// Attachment, SkinnedAttachment, Anchor, CanonicalSize and AnimDef all dereference it, so they
	/// must be called from inside a recipe.
	/// </summary>
	public static FGOTreeInstance mTempTreeInstance = null;
	/// <summary>
	/// Name of the first SkinnedMeshRenderer found under the prefab given to Base, used by
	/// SkinnedAttachment when no target mesh is named. Build resets it before and after each recipe
	/// so the value does not carry into the next build.
	/// </summary>
	public static string mDefaultMeshName = null;	
	/// <summary>
	/// Edits queued by the recipe and applied by Build only after the recipe returns, then cleared.
	/// Because nothing touches the hierarchy until Build walks these lists, a recipe may queue
	/// edits before or after calling Base.
	/// </summary>
	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();
	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();
	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();
	/// <summary>
	/// Item passed to the current Build. CustomizationChoice reads its type, which is how recipes
	/// see the item even though none of the registered lambdas use their own item parameter.
	/// </summary>
	public static FItem mTempItem = null;
	
	/// <summary>
	/// Runs every public static method of this class marked with GOTreeInit, so registration code
	/// only needs the attribute to be picked up. Reflection gives no guaranteed order between such
	/// methods. Calling Init a second time re-runs them, and Define then throws on the first name
	/// that is already registered.
	/// </summary>
	public static void Init()
	{
		System.Reflection.MethodInfo[] methods = typeof(FGOTreeManager).GetMethods( 
			System.Reflection.BindingFlags.Public | 
			System.Reflection.BindingFlags.Static | 
			System.Reflection.BindingFlags.FlattenHierarchy );
		foreach( System.Reflection.MethodInfo method in methods )
		{
			// The false argument means inherited attribute declarations are not considered; the
			// attribute has to sit on the method itself.
			if ( method.GetCustomAttributes( typeof( GOTreeInit ), false ).Length > 0 )
			{
				// Null target because the methods are static; null arguments mean each marked
				// method must take no parameters, or Invoke throws TargetParameterCountException.
				method.Invoke( null, null );
			}
		}
	}
	
	/// <summary>
	/// Wraps the delegate in an FGOTreeBuilder and stores it under name. The delegate does not run
	/// now; it runs once per Build of that name.
	/// </summary>
	public static void Define( string name, FGOTreeBuilder.BuildMethodDelegate buildMethod )
	{
		mBuilders.Add(name, new FGOTreeBuilder(buildMethod));
	}

	/// <summary>
	/// Returns null for an unknown name instead of throwing, and Build(string, FItem) passes that
	/// on as a null result.
	/// </summary>
	public static FGOTreeBuilder GetBuilder( string name )
	{
		FGOTreeBuilder tBuilder;
		if ( mBuilders.TryGetValue( name, out tBuilder ) ) { return tBuilder; }
		return null;	
	}
	
	// ----------------------------
	// Builder functions
	// ----------------------------
	
	public static void Base( string name )
	{
		// Loads the prefab by resource name and keeps it on the instance. A null result returns
		// early, leaving Base unset and mDefaultMeshName as it was.
		mTempTreeInstance.BasePrefab = FUtil.LoadPrefab(name);
		if ( mTempTreeInstance.BasePrefab == null ) { return; }
				
		// BasePrefab keeps the loaded asset while Base holds what Clone returns. Every later
		// attachment and every queued edit acts on Base, and Attachment also receives BasePrefab.
		mTempTreeInstance.Base = mTempTreeInstance.BasePrefab.Clone();
		
		// Inactive children are searched too, and the first renderer found supplies the default
		// skinned target. If the prefab has none, mDefaultMeshName keeps its earlier value, which
		// is null after Build's reset unless Base ran before in the same recipe.
		SkinnedMeshRenderer tMesh = mTempTreeInstance.BasePrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>();
		if ( tMesh != null ) { mDefaultMeshName = tMesh.name; }
	}	
	
	public static void ReplaceTexture( string oldTexture, string newTexture )
	{
		// Only queued here. Build applies each pair across the whole Base hierarchy after the
		// recipe returns, before any material replacement.
		mTempReplaceTextures.Add(new FReplaceTextureEntry(oldTexture, newTexture));
	}
	
	public static void ReplaceMaterial( string oldMaterial, string newMaterial )
	{
		// Queued like textures. Build applies these after every texture replacement has been made.
		mTempReplaceMaterials.Add(new FReplaceMaterialEntry(oldMaterial, newMaterial));
	}
	
	public static GameObject Attachment( string attachPointName, string attachmentName )
	{
		// Adds attachmentName at the named attach point of Base and also passes BasePrefab, so
		// Base must have been called earlier in the same recipe.
		return mTempTreeInstance.Base.AddAttachment(attachPointName, attachmentName, mTempTreeInstance.BasePrefab);
	}	

	public static GameObject SkinnedAttachment( string attachmentName, string attachToMeshName = null )
	{
		// A null mesh name falls back to the first skinned mesh found by Base. If Base has not run
		// yet in this recipe, that default is null, because Build clears it before invoking the
		// recipe.
		if (attachToMeshName == null) { attachToMeshName = mDefaultMeshName; }
		return mTempTreeInstance.Base.AddSkinnedAttachment(attachmentName, attachToMeshName);
	}
	
	public static void Anchor( float x, float y )
	{
		// Stored on the instance as given. Unit recipes pass whole numbers such as (0, -32)
		// together with a CanonicalSize of 76 by 76, while item and head recipes pass fractions
		// together with 1 by 1.
		mTempTreeInstance.AnchorOffset = new Vector2( x, y );
	}
	
	public static void CanonicalSize( float x, float y )
	{
		// Only stored on the instance; nothing in this class reads it back.
		mTempTreeInstance.CanonicalSize = new Vector2( x, y );
	}
	
	public static string CustomizationChoice( string defaultItemType, string category )
	{
		// Attempt to use the type of the item being built
		FItemType tItemType = null;
		// The item's own type takes precedence over defaultItemType, so the same recipe yields
		// per-item choices when Build gets an item and default choices otherwise. Example:
		// Build("Villager", null) leaves mTempItem null, so the lookup falls through to the
		// default type registered as "Villager".
		if ( mTempItem != null) { tItemType = mTempItem.Type; }
		
		// If there is no item type, use the default type
		if ( tItemType == null )
		{
			tItemType = FApp.ItemTypeManager.GetDefaultType(defaultItemType);
			// With no item type and no default type the result is null. Recipes then either
			// compare it against "Male" and take the female branch, or concatenate it into a path,
			// where C# treats null as an empty string.
			if ( tItemType == null ) { return null; }
		}
	
		// Get customization choice from that item type and category
		string customizationChoice = FCustomizationManager.GetCustomizationChoice( tItemType, category, true );
		return customizationChoice;
	}
		
	public static void TransformColor1( Color color, GameObject root = null )
	{
		// Queues slot 1 with the color. A null root makes Build apply it across the whole Base
		// hierarchy; otherwise it applies from root down. Root is held by reference, so it can be
		// an attachment returned earlier in the same recipe.
		mTempTransformColors.Add(new FTransformColorEntry( 1, color, root ));
	}

	public static void TransformColor2( Color color, GameObject root = null )
	{
		// Same as TransformColor1 but for slot 2, which Build maps to the _Xform2 material
		// property; the unit recipes use this slot for skin color.
		mTempTransformColors.Add(new FTransformColorEntry( 2, color, root ));
	}

	public static void TransformColor3( Color color, GameObject root = null )
	{
		// Slot 3, mapped to _Xform3 by Build; the unit recipes use it for hair color.
		mTempTransformColors.Add(new FTransformColorEntry( 3, color, root ));
	}


	public static void TransformColor1( string hexColor, GameObject root = null )
	{
		// The hex string is converted at queue time, so Build only ever sees the resulting Color.
		TransformColor1( FUtil.ColorFromHex( hexColor ), root );
	}

	public static void TransformColor2( string hexColor, GameObject root = null )
	{
		TransformColor2( FUtil.ColorFromHex( hexColor ), root );
	}

	public static void TransformColor3( string hexColor, GameObject root = null )
	{
		TransformColor3( FUtil.ColorFromHex( hexColor ), root );
	}

	public static void AnimDef( string animDefName )
	{
		// The definition is looked up now, and Build later asks it for an entry and starts that
		// animation. If the recipe never calls this, or the lookup gives null, Build starts no
		// animation.
		mTempTreeInstance.AnimDef = FAnimDefManager.GetAnimDef( animDefName );
	}
	
	// ----------------------------
	// Build builder
	// ----------------------------
	public static FGOTreeInstance Build( string name, FItem item )
	{
		FGOTreeBuilder tBuilder = GetBuilder( name );
		// An unknown name returns null without touching any shared state.
		if ( tBuilder == null ) { return null; }
		return Build( tBuilder, item );
	}
	
	public static FGOTreeInstance Build( FGOTreeBuilder builder, FItem item )
	{
		// The instance, default mesh name and item are reset before the recipe runs. The lists are
		// only cleared after they have been applied below, so if the recipe throws, the applying
		// and resetting are skipped and the queued edits remain for the next Build.
		mTempTreeInstance = new FGOTreeInstance();
		mDefaultMeshName = null;
		mTempItem = item;
		// Runs the recipe, and every helper it calls writes into the static fields. A recipe that
		// itself called Build would have mTempTreeInstance replaced and then nulled on return, so
		// builds must not nest.
		builder.BuildMethod.Invoke( item );
				
		// Keeps a reference for the return value, because mTempTreeInstance is set to null before
		// returning.
		FGOTreeInstance tTreeInstance = mTempTreeInstance;
		
		// Replace any textures before animation
		foreach( FReplaceTextureEntry tReplaceTextureEntry in mTempReplaceTextures )
		{
			// Texture pass first, then materials, then colors. Each entry walks the Base hierarchy
			// once; an empty list does no work.
			mTempTreeInstance.Base.ReplaceTextureRecursive( tReplaceTextureEntry.OldTexture, tReplaceTextureEntry.NewTexture );
		}
		mTempReplaceTextures.Clear();
		
		// Replace any materials before animation
		foreach( FReplaceMaterialEntry tReplaceMaterialEntry in mTempReplaceMaterials )
		{
			mTempTreeInstance.Base.ReplaceMaterialRecursive( tReplaceMaterialEntry.OldMaterial, tReplaceMaterialEntry.NewMaterial );
		}
		mTempReplaceMaterials.Clear();

		// Transform any colors before animation
		foreach( FTransformColorEntry tTransformColorEntry in mTempTransformColors )
		{
			string tMaterialProeprty;
			// Maps the slot number to a material property name. Any index other than 1 to 3 is
			// skipped by continue instead of failing.
			switch ( tTransformColorEntry.TransformIndex )
			{
			case 1: tMaterialProeprty = "_Xform1"; break;
			case 2: tMaterialProeprty = "_Xform2"; break;
			case 3: tMaterialProeprty = "_Xform3"; break;
			default: continue;
			}
			
			GameObject tRoot = tTransformColorEntry.Root;
			// A null root targets the whole Base. Example: a unit recipe queues slot 2 twice, once
			// with the head attachment as root and once with no root, so the skin color reaches
			// the head and everything under Base.
			if ( tRoot == null ) { tRoot = mTempTreeInstance.Base; }
			tRoot.SetMaterialColorRecursive( tMaterialProeprty, tTransformColorEntry.TransformColor );
		}
		mTempTransformColors.Clear();
				
		if ( mTempTreeInstance.AnimDef != null )
		{
			// Only the single entry returned by SelectForType(0) is started; a null entry means no
			// animation.
			FAnimEntry tAnimEntry = mTempTreeInstance.AnimDef.SelectForType(0);
			if ( tAnimEntry != null )
			{
				// This class derives from nothing, so it cannot start coroutines itself and
				// borrows FPluginRelay.Instance. The animation starts at the end of the current
				// frame, after Build has already returned the instance.
				FPluginRelay.Instance.StartCoroutine( PlayAnimAtEndOfFrame( mTempTreeInstance.Base, tAnimEntry.Name ) );
			}
		}
			
		// Clears the shared state so the next Build starts clean and helpers called outside a
		// recipe find null.
		mTempTreeInstance = null;
		mTempItem = null;
		mDefaultMeshName = null;
		
		return tTreeInstance;
	}
	
	public static System.Collections.IEnumerator PlayAnimAtEndOfFrame( GameObject target, string anim )
	{
		yield return new WaitForEndOfFrame();
		// Unity's overloaded null check also treats a target destroyed between Build and the end
		// of the frame as null, so nothing is played on it.
		if ( target != null )
		{
			target.PlayAnimRecursive( anim, 1.0f, false );
		}
	}
	
	/// <summary>
	/// Maps a hair choice name to the hex string that TransformColor3 expects. Any other name, null
	/// included since a null string matches no case, returns the "000000" fallback.
	/// </summary>
	public static string ConvertCustomizationHair( string s )
	{
		switch( s )
		{
		case "HairPink": 		return cHairColorPink;
		case "HairBlue": 		return cHairColorBlue;
		case "HairCyan": 		return cHairColorCyan;
		case "HairGreen": 		return cHairColorGreen;
		case "HairPurple": 		return cHairColorPurple;
		case "HairMagenta": 	return cHairColorMagenta;
		case "HairBlonde": 		return cHairColorBlonde;
		case "HairBrown": 		return cHairColorBrown;
		case "HairGrey": 		return cHairColorGrey;
		case "HairBlack": 		return cHairColorBlack;
		case "HairRed": 		return cHairColorRed;
		case "HairOrange": 		return cHairColorOrange;
		case "HairBlueGrey": 	return cHairColorBlueGrey;
		}
		return "000000";
	}

	/// <summary>
	/// Same mapping for skin choices, used with TransformColor2; unknown or null names also return
	/// "000000".
	/// </summary>
	public static string ConvertCustomizationSkin( string s )
	{
		switch( s )
		{
		case "SkinColor1": return cSkinColor1;
		case "SkinColor2": return cSkinColor2;
		case "SkinColor3": return cSkinColor3;
		case "SkinColor4": return cSkinColor4;
		case "SkinColor5": return cSkinColor5;
		case "SkinColor6": return cSkinColor6;
		case "SkinColor7": return cSkinColor7;
		case "SkinColor8": return cSkinColor8;
		case "SkinColor9": return cSkinColor9;
		}
		return "000000";
	}

	/// <summary>
	/// Skin color hex strings read both by ConvertCustomizationSkin and by the SkinColor1 to
	/// SkinColor9 swatch recipes, so a change here alters units and swatches together.
	/// </summary>
	private static string cSkinColor1 = "9F8A73";
	private static string cSkinColor2 = "2D211A";
	private static string cSkinColor3 = "AE9D6E";
	private static string cSkinColor4 = "74634A";
	private static string cSkinColor5 = "C1BFBD";
	private static string cSkinColor6 = "4389CE";
	private static string cSkinColor7 = "5157D4";
	private static string cSkinColor8 = "830e00";
	private static string cSkinColor9 = "5FC736";

	/// <summary>
	/// Hair color hex strings, shared the same way between ConvertCustomizationHair and the hair
	/// swatch recipes.
	/// </summary>
	private static string cHairColorPink = "FF92D7";
	private static string cHairColorBlue = "0037FF";
	private static string cHairColorCyan = "00CCE8";
	private static string cHairColorGreen = "32BF32";
	private static string cHairColorPurple = "3300D2";
	private static string cHairColorMagenta = "D422C8";
	private static string cHairColorBlonde = "FFE08E";
	private static string cHairColorBrown = "5a2c08";
	private static string cHairColorGrey = "9AC4E1";
	private static string cHairColorBlack = "000911";
	private static string cHairColorRed = "BF0014";
	private static string cHairColorOrange = "E84800";
	private static string cHairColorBlueGrey = "3C5670";

	/// <summary>
	/// Marked so Init finds and runs it. Each Define only registers a lambda, which runs once per
	/// Build; every lambda ignores its item parameter and reaches the item through
	/// CustomizationChoice.
	/// </summary>
	[GOTreeInit]
	public static void InitUnits()
	{
		// Humanoid recipe; Warrior, Priest, Hunter, Slinger, Archer and Chieftain follow the same
		// steps with their own names. AnimDef comes before Base, which works because it only
		// writes a field on the instance.
		Define("Villager", 
		(FItem item) =>
		{
			AnimDef("Villager");
			
			string tGender = CustomizationChoice( "Villager", "Gender" );
			GameObject tHeadAttachment = null;
			// Only the exact string "Male" picks the male body; any other choice, including null
			// when no item type is found, picks the female one.
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/VillagerMale");
				string tHead = CustomizationChoice( "Villager", "HeadMale" );
				// Base has already run, so this call can use its default skinned mesh. A null head
				// choice concatenates to just "Prefabs/Attachments/".
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				// Queued, so Build applies it after the recipe returns, once the head and weapon
				// attachments already exist.
				ReplaceMaterial( "MaleBodyDefault", "Prefabs/Attachments/MaleBodyVillager" );
			}
			else
			{
				Base("Prefabs/Units/VillagerFemale");
				string tHead = CustomizationChoice( "Villager", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "FemaleBodyDefault", "Prefabs/Attachments/FemaleBodyVillager" );
			}
			
			string tWeapons = CustomizationChoice( "Villager", "Weapons" );
			// The weapon goes onto the same default skinned mesh as the head.
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			
			// The choice name is converted to a hex string before queuing; an unrecognised choice
			// gives the "000000" fallback.
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Villager", "HairColor" ) );
			// Hair color is rooted at the head attachment only. If that attachment came back null,
			// the root falls back to the whole Base in Build.
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Villager", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			// Second slot 2 entry with no root, so the same skin color is applied across the whole
			// Base as well as the head.
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			// Unit recipes share this canonical size and differ only in anchor offset.
			CanonicalSize( 76, 76 );
		});
		
		// Uses the villager bodies but queues no body material replacement, so the bodies keep the
		// prefab's materials.
		Define("Warrior", 
		(FItem item) =>
		{
			AnimDef("Warrior");
			
			string tGender = CustomizationChoice( "Warrior", "Gender" );
			GameObject tHeadAttachment = null;
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/VillagerMale");
				string tHead = CustomizationChoice( "Warrior", "HeadMale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
			}
			else
			{
				Base("Prefabs/Units/VillagerFemale");
				string tHead = CustomizationChoice( "Warrior", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
			}
			
			string tWeapons = CustomizationChoice( "Warrior", "Weapons" );
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Warrior", "HairColor" ) );
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Warrior", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		// Same steps with priest bodies and no material replacement.
		Define("Priest", 
		(FItem item) =>
		{
			AnimDef("Priest");
			
			string tGender = CustomizationChoice( "Priest", "Gender" );
			GameObject tHeadAttachment = null;
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/PriestMale");
				string tHead = CustomizationChoice( "Priest", "HeadMale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
			}
			else
			{
				Base("Prefabs/Units/PriestFemale");
				string tHead = CustomizationChoice( "Priest", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
			}
			
			string tWeapons = CustomizationChoice( "Priest", "Weapons" );
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Priest", "HairColor" ) );
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Priest", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		// Same as Villager apart from the replacement body materials.
		Define("Hunter", 
		(FItem item) =>
		{
			AnimDef("Hunter");
			
			string tGender = CustomizationChoice( "Hunter", "Gender" );
			GameObject tHeadAttachment = null;
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/VillagerMale");
				string tHead = CustomizationChoice( "Hunter", "HeadMale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "MaleBodyDefault", "Prefabs/Attachments/MaleBodyHunter" );
			}
			else
			{
				Base("Prefabs/Units/VillagerFemale");
				string tHead = CustomizationChoice( "Hunter", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "FemaleBodyDefault", "Prefabs/Attachments/FemaleBodyHunter" );
			}
			
			string tWeapons = CustomizationChoice( "Hunter", "Weapons" );
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Hunter", "HairColor" ) );
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Hunter", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Slinger", 
		(FItem item) =>
		{
			AnimDef("Slinger");
			
			string tGender = CustomizationChoice( "Slinger", "Gender" );
			GameObject tHeadAttachment = null;
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/VillagerMale");
				string tHead = CustomizationChoice( "Slinger", "HeadMale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "MaleBodyDefault", "Prefabs/Attachments/MaleBodySlinger" );
			}
			else
			{
				Base("Prefabs/Units/VillagerFemale");
				string tHead = CustomizationChoice( "Slinger", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "FemaleBodyDefault", "Prefabs/Attachments/FemaleBodySlinger" );
			}
			
			string tWeapons = CustomizationChoice( "Slinger", "Weapons" );
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Slinger", "HairColor" ) );
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Slinger", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		// Same as Villager with archer materials and one extra fixed attachment.
		Define("Archer", 
		(FItem item) =>
		{
			AnimDef("Archer");
			
			string tGender = CustomizationChoice( "Archer", "Gender" );
			GameObject tHeadAttachment = null;
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/VillagerMale");
				string tHead = CustomizationChoice( "Archer", "HeadMale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "MaleBodyDefault", "Prefabs/Attachments/MaleBodyArcher" );
			}
			else
			{
				Base("Prefabs/Units/VillagerFemale");
				string tHead = CustomizationChoice( "Archer", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
				ReplaceMaterial( "FemaleBodyDefault", "Prefabs/Attachments/FemaleBodyArcher" );
			}
			
			string tWeapons = CustomizationChoice( "Archer", "Weapons" );
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			// Added on top of whichever weapon was chosen, for both genders.
			SkinnedAttachment("Prefabs/Attachments/ItemBowArrow01");
			
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Archer", "HairColor" ) );
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Archer", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		// Same steps with chief bodies and no material replacement.
		Define("Chieftain", 
		(FItem item) =>
		{
			AnimDef("Chieftain");
			
			string tGender = CustomizationChoice( "Chieftain", "Gender" );
			GameObject tHeadAttachment = null;
			if ( tGender == "Male" )
			{
				Base("Prefabs/Units/ChiefMale");
				string tHead = CustomizationChoice( "Chieftain", "HeadMale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
			}
			else
			{
				Base("Prefabs/Units/ChiefFemale");
				string tHead = CustomizationChoice( "Chieftain", "HeadFemale" );
				tHeadAttachment = SkinnedAttachment("Prefabs/Attachments/"+tHead);
			}
			
			string tWeapons = CustomizationChoice( "Chieftain", "Weapons" );
			SkinnedAttachment("Prefabs/Attachments/"+tWeapons);
			
			string tHairColor = ConvertCustomizationHair( CustomizationChoice( "Chieftain", "HairColor" ) );
			TransformColor3( tHairColor, tHeadAttachment );
			
			string tSkinColor = ConvertCustomizationSkin( CustomizationChoice( "Chieftain", "SkinColor" ) );
			TransformColor2( tSkinColor, tHeadAttachment );
			TransformColor2( tSkinColor );
			
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		// Creature recipes: one prefab, one animation definition and a per-creature anchor. They
		// make no customization lookups, so the item has no effect on the result.
		Define("TRex", 
		(FItem item) =>
		{
			Base("Prefabs/Units/TRex");
			AnimDef("TRex");
			Anchor( 0, -40 );
			CanonicalSize( 76, 76 );
		});
		
		// Different prefab and anchor but the same animation definition as TRex.
		Define("PetTRex", 
		(FItem item) =>
		{
			Base("Prefabs/Units/PetTRex");
			AnimDef("TRex");
			Anchor( 0, -20 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Yeti", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Yeti");
			AnimDef("Yeti");
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Dilo", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Dilo");
			AnimDef("Dilo");
			Anchor( 0, -30 );
			CanonicalSize( 76, 76 );
		});
		
		Define("DiloJr", 
		(FItem item) =>
		{
			Base("Prefabs/Units/DiloJr");
			AnimDef("DiloJr");
			Anchor( 0, -25 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Mammoth", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Mammoth");
			AnimDef("Mammoth");
			Anchor( -1, -32 );
			CanonicalSize( 76, 76 );
		});
		
		// Reuses the Mammoth prefab and swaps one texture; the swap is queued and applied after
		// the recipe returns.
		Define("MamaMammoth", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Mammoth");
			ReplaceTexture( "MammothTexture", "Prefabs/Units/MamaTootsTexture" );
			AnimDef("MamaMammoth");
			Anchor( -1, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Toots", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Toots");
			AnimDef("Toots");
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Dummy", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Dummy");
			AnimDef("Dummy");
			Anchor( -8, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Sabertooth", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Sabertooth");
			AnimDef("Sabertooth");
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Rat", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Rat");
			AnimDef("Rat");
			Anchor( -2, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Ptero", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Ptero");
			AnimDef("Ptero");
			Anchor( 8, -24 );
			CanonicalSize( 76, 76 );
		});
		
		// Shares the Ptero animation definition with its own prefab.
		Define("Ptero2", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Ptero2");
			AnimDef("Ptero");
			Anchor( 8, -24 );
			CanonicalSize( 76, 76 );
		});
		
		// Effect recipes set no AnimDef, so Build starts no animation for them.
		Define("SwampGasFull", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXTootsCloudFull");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("SwampGasHalf", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXTootsCloudHalf");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("DiloProjectile", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXDiloSpitBall");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("YetiSnowball", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXYetiSnowball");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("YetiSuperSnowball", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXYetiSuperSnowball");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Meteor", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXMeteorBall");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("MeteorTail", 
		(FItem item) =>
		{
			Base("Prefabs/FX/FXMeteorBallTail");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("VictoryFlag", 
		(FItem item) =>
		{
			Base("Prefabs/Units/VictoryFlag");
			AnimDef("VictoryFlag");
			Anchor( 0, -32 );
			CanonicalSize( 76, 76 );
		});
		
		Define("PrizeBox", 
		(FItem item) =>
		{
			Base("Prefabs/Units/PrizeBox");
			AnimDef("PrizeBox");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		// Its own prefab driven by the PrizeBox animation definition.
		Define("Cornucopia", 
		(FItem item) =>
		{
			Base("Prefabs/Units/Cornucopia");
			AnimDef("PrizeBox");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("ProjectileVillager", 
		(FItem item) =>
		{
			Base("Prefabs/FX/ProjectileVillager");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		// Building recipes all use a zero anchor and the unit canonical size.
		Define("DenBase", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/DenBase");
			AnimDef("DenBase");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("BuildingBase", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/BuildingBase");
			AnimDef("BuildingBase");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Granary", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/Granary");
			AnimDef("Granary");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		// Registered as LumberCamp while loading the Lumbermill prefab and the LumberMill
		// animation definition; callers must use the registered name.
		Define("LumberCamp", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/Lumbermill");
			AnimDef("LumberMill");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Quarry", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/Quarry");
			AnimDef("Quarry");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Temple", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/Temple");
			AnimDef("Temple");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		Define("Tower", 
		(FItem item) =>
		{
			Base("Prefabs/Buildings/Tower");
			AnimDef("Tower");
			Anchor( 0, 0 );
			CanonicalSize( 76, 76 );
		});
		
		// Item recipes use a canonical size of 1 by 1 and fractional anchors, unlike the 76 by 76
		// units.
		Define("ItemPitchfork01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemPitchfork01");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemPitchfork02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemPitchfork02");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemClub01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemClub01");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemClub02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemClub02");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemEp7Bat", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemEp7Bat");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemEp7HockeyStick", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemEp7HockeyStickR");
			Anchor( -0.15f, 0 );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemEp7FoamHand", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemEp7FoamHandR");
			Anchor( 0, -0.05f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemAxe01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemAxe01");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemAxe02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemAxe02");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemBow01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemBow01");
			Anchor( 0.3f, -0.3f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemBow02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemBow02");
			Anchor( 0.3f, -0.3f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemStaff01", 
		(FItem item) =>
		{
			// This staff and ItemSword05 use canonical sizes below 1 and a zero anchor, unlike the
			// other items.
			Base("Prefabs/Attachments/ItemStaff01R");
			Anchor( 0, 0 );
			CanonicalSize( 0.8f, 0.8f );
		});
		
		Define("ItemSword01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemSword01");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemSword02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemSword02");
			Anchor( 0.2f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemSword03", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemSword03");
			Anchor( 0.1f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemSword04", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemSword04");
			Anchor( 0.1f, -0.2f );
			CanonicalSize( 1, 1 );
		});
		
		Define("ItemSword05", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/ItemSword05R");
			Anchor( 0, 0 );
			CanonicalSize( 0.9f, 0.9f );
		});
		
		// Head recipes share one anchor and size. Each builds a standalone head as its own Base,
		// separate from the heads that SkinnedAttachment puts on units.
		Define("HeadMaleChieftain01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMaleChief01R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMaleArcher01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMaleArcher01R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale01R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale02R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale03", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale03R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale04", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale04R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale05", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale05R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale06", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale06R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale07", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale07R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMale08", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMale08R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMalePumpkinHead", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMalePumpkinHeadR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMaleWitchHat", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMaleWitchHatR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMaleXmasHat", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMaleXmasHatR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMaleRaysTheDead", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMalePumpkinHeadR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadMaleFootballHelmet", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadMalePumpkinHeadR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemaleChieftain01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemaleChief01R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemaleArcher01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemaleArcher01R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale01", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale01R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale02", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale02R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale03", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale03R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale04", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale04R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale05", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale05R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale06", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale06R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale07", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale07R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemale08", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemale08R");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemalePumpkinHead", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemalePumpkinHeadR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemaleWitchHat", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemaleWitchHatR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemaleXmasHat", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemaleXmasHatR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemaleRaysTheDead", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemaleWitchHatR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		Define("HeadFemaleFootballHelmet", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/HeadFemaleWitchHatR");
			Anchor( 0, -0.8f );
			CanonicalSize( 1, 1 );
		});
		
		// Hair swatch recipes: the registered names match the cases of ConvertCustomizationHair,
		// and each tints the shared swatch prefab through slot 3 with the same constant that
		// conversion returns.
		Define("HairOrange", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorOrange );
		});
		
		Define("HairBlack", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorBlack );
		});
		
		Define("HairBlonde", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorBlonde );
		});
		
		Define("HairGrey", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorGrey );
		});
		
		Define("HairRed", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorRed );
		});
		
		Define("HairBrown", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorBrown );
		});
		
		Define("HairPink", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorPink );
		});
		
		Define("HairBlue", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorBlue );
		});
		
		Define("HairGreen", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorGreen );
		});
		
		Define("HairCyan", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorCyan );
		});
		
		Define("HairMagenta", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorMagenta );
		});
		
		Define("HairPurple", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchHair");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor3( cHairColorPurple );
		});
		
		// Skin swatch recipes, named like the cases of ConvertCustomizationSkin and tinted through
		// slot 2 with the matching constant.
		Define("SkinColor1", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor1 );
		});
		
		Define("SkinColor2", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor2 );
		});
		
		Define("SkinColor3", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor3 );
		});
		
		Define("SkinColor4", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor4 );
		});
		
		Define("SkinColor5", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor5 );
		});
		
		Define("SkinColor6", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor6 );
		});
		
		Define("SkinColor7", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor7 );
		});
		
		Define("SkinColor8", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor8 );
		});
		
		Define("SkinColor9", 
		(FItem item) =>
		{
			Base("Prefabs/Attachments/UISwatchSkin");
			Anchor( 0, 0 );
			CanonicalSize( 1, 1 );
			TransformColor2( cSkinColor9 );
		});
		
		// No AnimDef, so Build starts no animation.
		Define("Zombie", 
		(FItem item) =>
		{
			Base("Prefabs/Units/CombatTestZombie");
			Anchor( 0, -35 );
			CanonicalSize( 76, 76 );
		});
		
		// Anchor and CanonicalSize come before Base here, which works because they only write
		// fields on the instance. Every choice is read against the Chieftain default type.
		Define("TestCustom", 
		(FItem item) =>
		{
			Anchor( 0, -35 );
			CanonicalSize( 76, 76 );
			
			GameObject tHeadAttachment = null;
			// Only the exact choice "Female" takes the female body, the reverse of the unit
			// recipes, so a null choice builds the male test body.
			if ( FGOTreeManager.CustomizationChoice( "Chieftain", "Gender" ) == "Female" )
			{
				Base("Prefabs/Units/VillagerFemale");
			}
			else
			{
				Base("Prefabs/test/MaleBody01");
				
				if ( FGOTreeManager.CustomizationChoice( "Chieftain", "Head" ) == "B" )
				{
					tHeadAttachment = SkinnedAttachment("Prefabs/test/MaleHead02");
				}
				else
				{
					tHeadAttachment = SkinnedAttachment("Prefabs/test/MaleHead01");
				}
				
				SkinnedAttachment("Prefabs/test/TestClub2");
				
				if ( FGOTreeManager.CustomizationChoice( "Chieftain", "Torso" ) == "Blue" )
				{
					// Queued like any texture swap and applied by Build after the recipe returns.
					ReplaceTexture( "MaleBodyDefault", "Prefabs/test/MaleBodyBlue" );
				}
			}

			// The clothing choice string itself is treated as a hex color and converted at queue
			// time; with no root it reaches the whole Base.
			FGOTreeManager.TransformColor1( FGOTreeManager.CustomizationChoice( "Chieftain", "ClothingColor" ) );
			
			// Only the male branch sets a head attachment, so a female build skips this tint.
			if ( tHeadAttachment != null )
			{
				FGOTreeManager.TransformColor1( "0000FF", tHeadAttachment );
			}
		});
	}
}
