/// <summary>
/// Describes one kind of game object, an item or a mob, loaded from an XML element and later copied
/// for individual players or items. LoadXml first calls Initialize, which fills defaults only once
/// per object. It then reads attributes over the current values and collects Tool, Cost, Behavior,
/// Power, HitpointLayer, Item, AbstractType and Stat children. Item children are kept as names
/// until FixupLoad resolves them through the item type manager, so FixupLoad must run after every
/// type has loaded. DeepCopy makes an independent instance bound to an optional player and item,
/// and that binding is what Instanced and SetPowerDamage check. Lookup helpers then answer
/// questions about tools, powers, hitpoint layers, stats and abstract type membership, and
/// CreateVisual builds a display node.
/// </summary>
[System.Serializable]
public class FItemType
{
	/// <summary>
	/// Child element names are matched against node.Name in LoadXml and ParsePowerNode.
	/// cItemNodeName and cMobNodeName are also checked as attribute names on the type element
	/// itself to choose Class.
	/// </summary>
	public const string cItemNodeName = "Item";
	public const string cMobNodeName = "Mob";
	public const string cToolNodeName = "Tool";
	public const string cCostNodeName = "Cost";
	public const string cBehaviorNodeName = "Behavior";
	public const string cPowerNodeName = "Power";
	public const string cItemType2NodeName = "ItemType2";
	public const string cProjectileNodeName = "Projectile";
	public const string cHitpointLayerNodeName = "HitpointLayer";
	public const string cAbstractTypeNodeName = "AbstractType";
	public const string cStatNodeName = "Stat";
	/// <summary>
	/// Attribute names for the flags that LoadXml reads with fixed fallbacks. The attribute read
	/// into IsPet is the one held by cIsInstantModeAtt.
	/// </summary>
	public const string cTapToLootAtt = "TapToLoot";
	public const string cCanBeABonusResourceAtt = "CanBeABonusResource";
	public const string cIsInstantModeAtt = "IsPet";
	public const string cScaleByItemTypeAtt = "ScaleByItemType";
	public const string cScaleByItemTypeFactorAtt = "ScaleByItemTypePercent";
	public const string cForcedTriggerNameAtt = "ForcedTriggerName";
	public const string cIsBasicResourceAtt = "IsBasicResource";
	public const string cCanCritAtt = "CanCrit";
	public const string cCustomizationAtt = "Customization";
	public static string MatchAnyMatchKey = "MatchAny";

	/// <summary>
	/// Set at the end of Initialize and copied by DeepCopy. While it is true, Initialize does
	/// nothing, so calling LoadXml again on the same object, or on a copy, keeps the values already
	/// present as defaults instead of resetting them.
	/// </summary>
	protected bool mInitialized;

	public int ID { get; set; }
	public FPlayer Player { get; set; }
	public FItem Item { get; set; }
	/// <summary>
	/// True when a Player or Item is attached, as DeepCopy does with its arguments. SetPowerDamage
	/// only writes to tool types for which this holds.
	/// </summary>
	public bool Instanced { get { return Player != null || Item != null; } }
	public FItemType.Classes Class { get; set; }
	public bool IsItem { get { return Class == Classes.Item; } }
	public bool IsMob { get { return Class == Classes.Mob; } }
	public bool SpawnAsHuman { get; set; }
	public bool SpawnAsAI { get; set; }
	/// <summary>
	/// The first LoadXml creates this list with the ID of All first, then this type's own name ID,
	/// then one ID per AbstractType child. For example, a type named Wolf with one AbstractType
	/// child named Predator holds [All, Wolf, Predator]. IsType and DeepCopy read the list without
	/// a null check, so LoadXml must have run first.
	/// </summary>
	protected System.Collections.Generic.List<int> mAbstractTypes;
	public System.Collections.Generic.List<int> AbstractTypes { get { return mAbstractTypes; } }
	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string VisualPrefab { get; set; }
	public bool OverlayVisibleName { get; set; }
	public string Sprite { get; set; }
	public string GOTreeName { get; set; }
	public float ZDepth { get; set; }
	public bool Visible { get; set; }
	public string AgeRequirement { get; set; }
	public bool Selectable { get; set; }
	public string Resource { get; set; }
	public bool IsResource { get { return !string.IsNullOrEmpty(Resource); } }
	public string Consumable { get; set; }
	public bool IsConsumable { get { return FUtil.Valid(Consumable); } }
	public bool Matchable { get; set; }
	public string MatchKey { get; set; }
	public bool Moveable { get; set; }
	public bool Slideable { get; set; }
	public bool TrainStompable { get; set; }
	public bool Obstructs { get; set; }
	public bool Placeable { get; set; }
	public bool ComingSoon { get; set; }
	public string PlaceTerrainUnder { get; set; }
	public string MoveableWithType { get; set; }
	public bool DestroyWhenMoved { get; set; }
	public bool Shuffleable { get; set; }
	public string UseToolSoundSet { get; set; }
	public string DamageSoundSet { get; set; }
	public string HealSoundSet { get; set; }
	public string DeathSoundSet { get; set; }
	public string CollectSoundSet { get; set; }
	public string SpawnSoundSet { get; set; }
	public string ImpactSoundSet { get; set; }
	public string DeathEffect { get; set; }
	public float DeathEffectTime { get; set; }
	public string UnlockTransformEffect { get; set; }
	public string UnlockAnim { get; set; }
	public string DeathPrizeBoxLootTable { get; set; }
	public string PersistentEffect { get; set; }
	public int PersistentEffectSortZ { get; set; }
	public string AnnounceSoundSet { get; set; }
	public string LockSprite { get; set; }
	public int LockSpriteDepthOffset { get; set; }
	public string LockDamageSoundSet { get; set; }
	public string LockDeathSoundSet { get; set; }
	public bool Locked { get; set; }
	public int LockPoints { get; set; }
	public string UnlockTransformType { get; set; }
	public bool SyncLockSpriteWithHitpoints { get; set; }
	public string LockedAnim { get; set; }
	public float LockedAnimSpeed { get; set; }
	public float LockSpriteScale { get; set; }
	public bool UnlockWithNearbyMatch { get; set; }
	public bool MatchableWhenLocked { get; set; }
	public bool DoTileMatchWhenUsed { get; set; }
	public bool StartCharged { get; set; }
	public int MaximumHitpoints { get; set; }
	public bool ShowHitpoints { get; set; }
	public bool DecrementHitpointsOnTileMatch { get; set; }
	public bool AnnounceDamage { get; set; }
	public float MinimumRange { get; set; }
	public float MaximumRange { get; set; }
	public int Heal { get; set; }
	public bool DoesHeal { get { return Heal > 0; } }
	public int Damage { get; set; }
	public bool DoesDamage { get { return Damage > 0; } }
	public int DamageLockCount { get; set; }
	public string LootTable { get; set; }
	public int SleepTurns { get; set; }
	public bool Block { get; set; }
	public bool TakesDamageAsTurns { get; set; }
	public bool Ices { get; set; }
	public int TurnsLostWhenDestroyed { get; set; }
	public bool OrthogonalAOE { get; set; }
	public float GroupHealRange { get; set; }
	public int StunTurns { get; set; }
	public bool AlwaysMoves { get; set; }
	public bool Lure { get; set; }
	public bool SamePlayerDamage { get; set; }
	public int Knockback { get; set; }
	public int Threat { get; set; }
	public bool MobAnnounce { get; set; }
	public bool IgnoreActualDamage { get; set; }
	public string DiesOnTerrainName { get; set; }

	/// <summary>
	/// LoadXml never clears this list, so Tool children from a later load are appended after any
	/// tools already present.
	/// </summary>
	protected System.Collections.Generic.List<FToolEntry> mTools;
	public System.Collections.Generic.List<FToolEntry> Tools { get { return mTools; } }
	public bool HasTools { get { return (mTools != null) && (mTools.Count > 0); } }

	/// <summary>
	/// Filled from mLoadItems by FixupLoad. DeepCopy does not copy it, so a copy's Items stays null
	/// until FixupLoad runs on that copy.
	/// </summary>
	protected System.Collections.Generic.List<FItemType> mItems;
	public System.Collections.Generic.List<FItemType> Items { get { return mItems; } }
	/// <summary>
	/// Names from Item children. They are kept because the named types may not exist yet while
	/// loading; FixupLoad looks them up later.
	/// </summary>
	protected System.Collections.Generic.List<string> mLoadItems;

	/// <summary>
	/// Each Cost child replaces this bucket completely. Initialize never sets it, so it stays null
	/// until a Cost element is parsed or a DeepCopy copies one in.
	/// </summary>
	protected FResourceBucket mCost;
	protected System.Collections.Generic.List<FBehaviorEntry> mBehaviors;
	public System.Collections.Generic.List<FBehaviorEntry> Behaviors { get { return mBehaviors; } }
	public bool HasBehaviors { get { return (mBehaviors != null) && (mBehaviors.Count > 0); } }

	/// <summary>
	/// Powers are stored in XML order. GetPower returns the first power with a given mode, so a
	/// second power with the same mode is never reached through the mode helpers.
	/// </summary>
	protected System.Collections.Generic.List<FPowerEntry> mPowers;
	protected System.Collections.Generic.List<FHitpointLayer> mHitpointLayers;
	public System.Collections.Generic.List<FHitpointLayer> HitpointLayers { get { return mHitpointLayers; } }
	public bool HasHitpointLayers { get { return (mHitpointLayers != null) && (mHitpointLayers.Count > 0); } }
	public int MoveCost { get; set; }
	public int Score { get; set; }
	public FResourceBucket Cost { get { return mCost; } }
	public bool StartsUnlocked { get; set; }
	public string IngameUpgradeType { get; set; }
	public bool HasIngameUpgrades { get { return FUtil.Valid(IngameUpgradeType); } }
	public bool ValidTeamMemberCheck { get; set; }
	/// <summary>
	/// The Food, Wood and Stone properties read and write mCost by resource name, so mCost must
	/// already exist from a Cost element or a DeepCopy.
	/// </summary>
	public int FoodCost
	{
		get
		{
			return mCost.GetAmount("Food");
		}
		set
		{
			mCost.SetAmount("Food", value);
		}
	}
	public int WoodCost
	{
		get
		{
			return mCost.GetAmount("Wood");
		}
		set
		{
			mCost.SetAmount("Wood", value);
		}
	}
	public int StoneCost
	{
		get
		{
			return mCost.GetAmount("Stone");
		}
		set
		{
			mCost.SetAmount("Stone", value);
		}
	}
	/// <summary>
	/// Both passive properties go through GetPower, so this type must have a power with Mode
	/// Passive. The setters change that power entry in place.
	/// </summary>
	public int PassivePowerAmount
	{
		get
		{
			return GetPower(FPowerEntry.Modes.Passive).Amount;
		}
		set
		{
			GetPower(FPowerEntry.Modes.Passive).Amount = value;
		}
	}
	public int PassivePowerFrequency
	{
		get
		{
			return GetPower(FPowerEntry.Modes.Passive).Frequency;
		}
		set
		{
			GetPower(FPowerEntry.Modes.Passive).Frequency = value;
		}
	}
	public bool CanCrit { get; set; }
	public bool TapToLoot { get; set; }
	public bool IsBasicResource { get; set; }
	public string ScaleByItemType { get; set; }
	public float ScaleByItemTypeFactor { get; set; }
	public bool CanBeABonusResource { get; set; }
	public bool IsPet { get; set; }
	public string ForcedTriggerName { get; set; }
	public FCustomization Customization { get; set; }

	/// <summary>
	/// The Automatic and Manual properties below forward to the helpers for their mode. When the
	/// mode has no power, the getters return 0 or an empty string and the setters do nothing.
	/// </summary>
	public int AutomaticPowerDamage
	{
		get
		{
			return GetPowerDamage(FPowerEntry.Modes.Automatic);
		}
		set
		{
			SetPowerDamage(FPowerEntry.Modes.Automatic, value);
		}
	}
	public int ManualPowerDamage
	{
		get
		{
			return GetPowerDamage(FPowerEntry.Modes.Manual);
		}
		set
		{
			SetPowerDamage(FPowerEntry.Modes.Manual, value);
		}
	}
	public string AutomaticPowerItemType
	{
		get
		{
			return GetPowerItemType(FPowerEntry.Modes.Automatic);
		}
		set
		{
			SetPowerItemType(FPowerEntry.Modes.Automatic, value);
		}
	}
	public string ManualPowerItemType
	{
		get
		{
			return GetPowerItemType(FPowerEntry.Modes.Manual);
		}
		set
		{
			SetPowerItemType(FPowerEntry.Modes.Manual, value);
		}
	}
	public int AutomaticPowerNumberProjectiles
	{
		get
		{
			return GetPowerNumberProjectiles(FPowerEntry.Modes.Automatic);
		}
		set
		{
			SetPowerNumberProjectiles(FPowerEntry.Modes.Automatic, value);
		}
	}
	public int ManualPowerNumberProjectiles
	{
		get
		{
			return GetPowerNumberProjectiles(FPowerEntry.Modes.Manual);
		}
		set
		{
			SetPowerNumberProjectiles(FPowerEntry.Modes.Manual, value);
		}
	}


	public enum Classes
	{
		None,		// we should never see this value, and if we do, it's an error
		Item,
		Mob,
		Any,		// match against any class
	}

	/// <summary>
	/// Resets most properties to their defaults, but only on the first call. It does not touch the
	/// lists, mCost, Customization, ID or the flags from CanCrit through ForcedTriggerName; LoadXml
	/// gives those flags fixed defaults itself.
	/// </summary>
	public void Initialize()
	{
		// This guard makes the defaults apply once per object. Without it, LoadXml on an object
		// that is already filled, or on a copy, would throw away its existing values.
		if (mInitialized)
		{
			return;
		}

		Player = null;
		Item = null;
		Name = string.Empty;
		VisibleName = string.Empty;
		Class = Classes.Item;
		SpawnAsHuman = false;
		SpawnAsAI = false;
		VisualPrefab = string.Empty;
		Sprite = string.Empty;
		OverlayVisibleName = false;
		GOTreeName = string.Empty;
		ZDepth = 100f;
		Visible = true;
		AgeRequirement = string.Empty;
		Selectable = true;
		Resource = string.Empty;
		Consumable = string.Empty;
		MatchKey = string.Empty;
		Matchable = true;
		Moveable = true;
		Slideable = true;
		TrainStompable = false;
		Obstructs = true;
		Placeable = false;
		ComingSoon = false;
		PlaceTerrainUnder = string.Empty;
		MoveableWithType = string.Empty;
		DestroyWhenMoved = false;
		Shuffleable = true;
		UseToolSoundSet = "UseTool";
		DamageSoundSet = string.Empty;
		HealSoundSet = string.Empty;
		DeathSoundSet = string.Empty;
		CollectSoundSet = string.Empty;
		SpawnSoundSet = string.Empty;
		ImpactSoundSet = string.Empty;
		DeathEffect = string.Empty;
		DeathEffectTime = 1f;
		UnlockTransformEffect = string.Empty;
		UnlockAnim = string.Empty;
		DeathPrizeBoxLootTable = string.Empty;
		PersistentEffect = string.Empty;
		PersistentEffectSortZ = -1;
		AnnounceSoundSet = string.Empty;
		LockDamageSoundSet = string.Empty;
		LockDeathSoundSet = string.Empty;
		Locked = false;
		LockPoints = 3;
		UnlockTransformType = string.Empty;
		LockSprite = string.Empty;
		LockSpriteDepthOffset = 30;
		SyncLockSpriteWithHitpoints = true;
		LockSpriteScale = 1.3f;
		LockedAnim = string.Empty;
		LockedAnimSpeed = 1f;
		UnlockWithNearbyMatch = false;
		MatchableWhenLocked = false;
		DoTileMatchWhenUsed = false;
		StartCharged = false;
		MaximumHitpoints = 1;
		ShowHitpoints = false;
		DecrementHitpointsOnTileMatch = false;
		AnnounceDamage = true;
		MinimumRange = 0f;
		MaximumRange = 0f;
		Heal = 0;
		Damage = 0;
		DamageLockCount = 0;
		OrthogonalAOE = false;
		GroupHealRange = 0f;
		StunTurns = 0;
		AlwaysMoves = false;
		Lure = false;
		SamePlayerDamage = false;
		Knockback = 0;
		Threat = 0;
		MobAnnounce = true;
		IgnoreActualDamage = false;
		LootTable = string.Empty;
		MoveCost = 1;
		Score = 0;
		SleepTurns = 0;
		Block = false;
		TakesDamageAsTurns = false;
		Ices = false;
		TurnsLostWhenDestroyed = 0;
		StartsUnlocked = false;
		IngameUpgradeType = string.Empty;
		ValidTeamMemberCheck = true;
		DiesOnTerrainName = string.Empty;

		mInitialized = true;
	}

	/// <summary>
	/// Returns false only when Name is missing or empty, and Initialize has already run by then.
	/// Most attributes pass the current property value as the fallback, so an omitted attribute
	/// keeps the default or earlier value. Shuffleable, StartsUnlocked, ValidTeamMemberCheck,
	/// DiesOnTerrain and the attributes from CanCrit through ForcedTriggerName use fixed fallbacks
	/// instead, so they overwrite any earlier value.
	/// </summary>
	public bool LoadXml(FItemTypeManager manager, System.Xml.XmlElement root)
	{
		Initialize();

		Name = root.GetAttrib("Name", string.Empty);
		if (string.IsNullOrEmpty(Name))
		{
			return false;
		}

		// The list is created only once, with All at index 0. If LoadXml runs again on the same
		// object, the list is kept and the new name's ID is appended after the earlier entries.
		int abstractTypeID = manager.GetOrCreateAbstractTypeID(Name);
		if (mAbstractTypes == null)
		{
			mAbstractTypes = new System.Collections.Generic.List<int>();
			mAbstractTypes.Add(manager.GetAbstractTypeID("All"));		// add the All type
		}
		mAbstractTypes.Add(abstractTypeID);

		// Looks up the localized name; an empty result falls back to Name. Because Name is
		// non-empty at this point, VisibleName is never empty after a successful load.
		VisibleName = FLoc.GetString("ItemType." + Name + ".VisibleName", false);
		if (string.IsNullOrEmpty(VisibleName))
		{
			VisibleName = Name;
		}

		// Only the presence of the attribute counts, not its value. Mob wins when both attributes
		// are present, and with neither the class keeps its current value, which is Item after a
		// fresh Initialize.
		if (root.HasAttribute(cMobNodeName))
		{
			Class = Classes.Mob;
		}
		else if (root.HasAttribute(cItemNodeName))
		{
			Class = Classes.Item;
		}

		SpawnAsHuman = root.GetAttrib("SpawnAsHuman", SpawnAsHuman);
		SpawnAsAI = root.GetAttrib("SpawnAsAI", SpawnAsAI);
		VisualPrefab = root.GetAttrib("VisualPrefab", VisualPrefab);

		Sprite = root.GetAttrib("Sprite", Sprite);
		// The extension is added only when ".png" appears nowhere in the name, so "Tree" becomes
		// "Tree.png" while "Tree.png" is unchanged. An empty Sprite stays empty.
		if (!string.IsNullOrEmpty(Sprite))
		{
			if (!Sprite.Contains(".png"))
			{
				Sprite = Sprite + ".png";
			}
		}

		GOTreeName = root.GetAttrib("GOTreeName", GOTreeName);
		OverlayVisibleName = root.GetAttrib("OverlayVisibleName", OverlayVisibleName);
		ZDepth = root.GetAttrib("ZDepth", ZDepth);
		Visible = root.GetAttrib("Visible", Visible);
		AgeRequirement = root.GetAttrib("AgeRequirement", AgeRequirement);
		Selectable = root.GetAttrib("Selectable", Selectable);
		Resource = root.GetAttrib("Resource", Resource);
		Consumable = root.GetAttrib("Consumable", Consumable);
		// Falls back to Name, so every loaded type ends up with a non-empty MatchKey.
		MatchKey = root.GetAttrib("MatchKey", MatchKey);
		if (string.IsNullOrEmpty(MatchKey))
		{
			MatchKey = Name;
		}
		Matchable = root.GetAttrib("Matchable", Matchable);
		Moveable = root.GetAttrib("Moveable", Moveable);
		Slideable = root.GetAttrib("Slideable", Slideable);
		TrainStompable = root.GetAttrib("TrainStompable", TrainStompable);
		Obstructs = root.GetAttrib("Obstructs", Obstructs);
		Placeable = root.GetAttrib("Placeable", Placeable);
		ComingSoon = root.GetAttrib("ComingSoon", ComingSoon);
		PlaceTerrainUnder = root.GetAttrib("PlaceTerrainUnder", PlaceTerrainUnder);
		MoveableWithType = root.GetAttrib("MoveableWithType", MoveableWithType);
		DestroyWhenMoved = root.GetAttrib("DestroyWhenMoved", DestroyWhenMoved);
		Shuffleable = root.GetAttrib("Shuffleable", true);
		// The sound attributes are named without the Set suffix; for example, DamageSound fills
		// DamageSoundSet.
		UseToolSoundSet = root.GetAttrib("UseToolSound", UseToolSoundSet);
		DamageSoundSet = root.GetAttrib("DamageSound", DamageSoundSet);
		HealSoundSet = root.GetAttrib("HealSound", HealSoundSet);
		DeathSoundSet = root.GetAttrib("DeathSound", DeathSoundSet);
		CollectSoundSet = root.GetAttrib("CollectSound", CollectSoundSet);
		SpawnSoundSet = root.GetAttrib("SpawnSound", SpawnSoundSet);
		ImpactSoundSet = root.GetAttrib("ImpactSound", ImpactSoundSet);
		DeathEffect = root.GetAttrib("DeathEffect", DeathEffect);
		DeathEffectTime = root.GetAttrib("DeathEffectTime", DeathEffectTime);
		UnlockTransformEffect = root.GetAttrib("UnlockTransformEffect", UnlockTransformEffect);
		UnlockAnim = root.GetAttrib("UnlockAnim", UnlockAnim);
		DeathPrizeBoxLootTable = root.GetAttrib("DeathPrizeBoxLootTable", DeathPrizeBoxLootTable);
		PersistentEffect = root.GetAttrib("PersistentEffect", PersistentEffect);
		PersistentEffectSortZ = root.GetAttrib("PersistentEffectSortZ", PersistentEffectSortZ);
		AnnounceSoundSet = root.GetAttrib("AnnounceSound", AnnounceSoundSet);
		LockDamageSoundSet = root.GetAttrib("LockDamageSound", LockDamageSoundSet);
		LockDeathSoundSet = root.GetAttrib("LockDeathSound", LockDeathSoundSet);
		Locked = root.GetAttrib("Locked", Locked);
		LockPoints = root.GetAttrib("LockPoints", LockPoints);
		UnlockTransformType = root.GetAttrib("UnlockTransformType", UnlockTransformType);
		LockSprite = root.GetAttrib("LockSprite", LockSprite);
		// Unlike Sprite, this has no empty check, so a type without a LockSprite attribute ends up
		// with ".png". LockSprite is therefore never empty after loading.
		if (!LockSprite.Contains(".png"))
		{
			LockSprite = LockSprite + ".png";
		}
		LockSpriteDepthOffset = root.GetAttrib("LockSpriteDepthOffset", LockSpriteDepthOffset);
		SyncLockSpriteWithHitpoints = root.GetAttrib("SyncLockSpriteWithHitpoints", SyncLockSpriteWithHitpoints);
		LockSpriteScale = root.GetAttrib("LockSpriteScale", LockSpriteScale);
		LockedAnim = root.GetAttrib("LockedAnim", LockedAnim);
		LockedAnimSpeed = root.GetAttrib("LockedAnimSpeed", LockedAnimSpeed);
		UnlockWithNearbyMatch = root.GetAttrib("UnlockWithNearbyMatch", UnlockWithNearbyMatch);
		MatchableWhenLocked = root.GetAttrib("MatchableWhenLocked", MatchableWhenLocked);
		DoTileMatchWhenUsed = root.GetAttrib("DoTileMatchWhenUsed", DoTileMatchWhenUsed);
		StartCharged = root.GetAttrib("StartCharged", StartCharged);

		MaximumHitpoints = root.GetAttrib("MaximumHitpoints", MaximumHitpoints);
		ShowHitpoints = root.GetAttrib("ShowHitpoints", ShowHitpoints);
		DecrementHitpointsOnTileMatch = root.GetAttrib("DecrementHitpointsOnTileMatch", DecrementHitpointsOnTileMatch);
		AnnounceDamage = root.GetAttrib("AnnounceDamage", AnnounceDamage);
		MinimumRange = root.GetAttrib("MinimumRange", MinimumRange);
		MaximumRange = root.GetAttrib("MaximumRange", MaximumRange);
		Heal = root.GetAttrib("Heal", Heal);
		Damage = root.GetAttrib("Damage", Damage);
		DamageLockCount = root.GetAttrib("DamageLockCount", DamageLockCount);
		OrthogonalAOE = root.GetAttrib("OrthogonalAOE", OrthogonalAOE);
		GroupHealRange = root.GetAttrib("GroupHealRange", GroupHealRange);
		StunTurns = root.GetAttrib("StunTurns", StunTurns);
		AlwaysMoves = root.GetAttrib("AlwaysMoves", AlwaysMoves);
		Lure = root.GetAttrib("Lure", Lure);
		SamePlayerDamage = root.GetAttrib("SamePlayerDamage", SamePlayerDamage);
		Knockback = root.GetAttrib("Knockback", Knockback);
		Threat = root.GetAttrib("Threat", Threat);
		// The XML attribute for LootTable is named Loot.
		LootTable = root.GetAttrib("Loot", LootTable);
		MoveCost = root.GetAttrib("MoveCost", MoveCost);
		Score = root.GetAttrib("Score", Score);
		SleepTurns = root.GetAttrib("SleepTurns", SleepTurns);
		Block = root.GetAttrib("Block", Block);
		TakesDamageAsTurns = root.GetAttrib("TakesDamageAsTurns", TakesDamageAsTurns);
		Ices = root.GetAttrib("Ices", Ices);
		TurnsLostWhenDestroyed = root.GetAttrib("TurnsLostWhenDestroyed", TurnsLostWhenDestroyed);
		StartsUnlocked = root.GetAttrib("StartsUnlocked", false);
		MobAnnounce = root.GetAttrib("MobAnnounce", MobAnnounce);
		IgnoreActualDamage = root.GetAttrib("IgnoreActualDamage", IgnoreActualDamage);
		IngameUpgradeType = root.GetAttrib("IngameUpgradeType", IngameUpgradeType);
		ValidTeamMemberCheck = root.GetAttrib("ValidTeamMemberCheck", true);
		// The attribute is DiesOnTerrain, stored in DiesOnTerrainName, and it always falls back to
		// empty rather than to the current value.
		DiesOnTerrainName = root.GetAttrib("DiesOnTerrain", string.Empty);
		CanCrit = root.GetAttrib(cCanCritAtt, false);
		TapToLoot = root.GetAttrib(cTapToLootAtt, false);
		IsBasicResource = root.GetAttrib(cIsBasicResourceAtt, false);
		ScaleByItemType = root.GetAttrib(cScaleByItemTypeAtt);
		// ScaleByItemTypePercent="150" becomes a factor of 1.5 after the next line. When the
		// attribute is absent the factor is 0, which ProcessScaleByItemType turns into 1 hitpoint
		// and 0 damage.
		ScaleByItemTypeFactor = root.GetAttrib(cScaleByItemTypeFactorAtt, 0f);
		ScaleByItemTypeFactor *= 0.01f;		// stored as a percentage 0-100, we store as 0-1
		CanBeABonusResource = root.GetAttrib(cCanBeABonusResourceAtt, false);
		IsPet = root.GetAttrib(cIsInstantModeAtt, false);
		ForcedTriggerName = root.GetAttrib(cForcedTriggerNameAtt, string.Empty);

		// Customization is replaced only when the attribute returns a non-null name; otherwise the
		// existing reference is kept.
		string customName = root.GetAttrib(cCustomizationAtt);
		if (customName != null)
		{
			Customization = FCustomizationManager.GetCustomization(customName);
		}

		// clear any defaults defined first
		//
		if (root.HasAttribute("ClearBehaviors"))
		{
			// The clear switches run before any children are read, so this element's own Behavior,
			// Power and HitpointLayer children fill fresh lists. Tools, items, stats and abstract
			// types have no such switch and always append, and a Cost child replaces the old cost.
			if (mBehaviors != null)
			{
				mBehaviors.Clear();		// remove any defined by the default type
				mBehaviors = null;
			}
		}
		if (root.HasAttribute("ClearPowers"))
		{
			if (mPowers != null)
			{
				mPowers.Clear();		// remove any defined by the default type
				mPowers = null;
			}
		}
		if (root.HasAttribute("ClearHitpointLayers"))
		{
			if (mHitpointLayers != null)
			{
				mHitpointLayers.Clear();		// remove any defined by the default type
				mHitpointLayers = null;
			}
		}

		// Child elements are matched by exact, case-sensitive name. Unknown elements and
		// non-element nodes such as comments and text are skipped.
		System.Xml.XmlNodeList nodeList = root.ChildNodes;
		foreach (System.Xml.XmlNode node in nodeList)
		{
			if (node.NodeType != System.Xml.XmlNodeType.Element)
			{
				continue;
			}
			else if (node.Name == cToolNodeName)
			{
				// Each Tool child appends an entry. If a tool name appears twice, HasTool and
				// GetToolEntry find the first one.
				FToolEntry toolEntry = ParseToolNode(node as System.Xml.XmlElement);
				if (toolEntry != null)
				{
					if (mTools == null)
					{
						mTools = new System.Collections.Generic.List<FToolEntry>();
					}
					mTools.Add(toolEntry);
				}
			}
			else if (node.Name == cCostNodeName)
			{
				// A later Cost element replaces the earlier bucket instead of merging with it.
				mCost = ParseCost(node as System.Xml.XmlElement);
			}
			else if (node.Name == cBehaviorNodeName)
			{
				FBehaviorEntry behaviorEntry = ParseBehaviorNode(node as System.Xml.XmlElement);
				if (behaviorEntry != null)
				{
					if (mBehaviors == null)
					{
						mBehaviors = new System.Collections.Generic.List<FBehaviorEntry>();
					}
					mBehaviors.Add(behaviorEntry);
				}
			}
			else if (node.Name == cPowerNodeName)
			{
				FPowerEntry powerEntry = ParsePowerNode(node as System.Xml.XmlElement);
				if (powerEntry != null)
				{
					if (mPowers == null)
					{
						mPowers = new System.Collections.Generic.List<FPowerEntry>();
					}
					mPowers.Add(powerEntry);
				}
			}
			else if (node.Name == cHitpointLayerNodeName)
			{
				FHitpointLayer entry = ParseHitpointLayerNode(node as System.Xml.XmlElement);
				if (entry != null)
				{
					if (mHitpointLayers == null)
					{
						mHitpointLayers = new System.Collections.Generic.List<FHitpointLayer>();
					}
					mHitpointLayers.Add(entry);
				}
			}
			else if (node.Name == cItemNodeName)
			{
				// This item string is loaded from the XML file and parsed in the game, so we cannot load the actual item yet. We need all the item types loaded.
				// Instead, we load the names of the items and locally store the names (and nothing else) until we resolve their references during Fixup.
				string entry = ParseItemNode(node as System.Xml.XmlElement);
				if (entry != null)
				{
					if (mLoadItems == null)
					{
						mLoadItems = new System.Collections.Generic.List<string>();
					}
					mLoadItems.Add(entry);
				}
			}
			else if (node.Name == cAbstractTypeNodeName)
			{
				// Appends to mAbstractTypes, which already exists because it was created above,
				// before this loop.
				ParseAbstractTypeNode(manager, node as System.Xml.XmlElement);
			}
			else if (node.Name == cStatNodeName)
			{
				// A Stat child without a valid Name comes back null and is dropped.
				FItemStat stat = ParseStatNode(node as System.Xml.XmlElement);
				if (stat != null)
				{
					if (mStats == null)
					{
						mStats = new System.Collections.Generic.List<FItemStat>();
					}
					mStats.Add(stat);
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Scalars are copied by value, ID included. Each list is rebuilt from its entries' own
	/// DeepCopy, and mCost is deep-copied. Customization is shared by reference, and mItems is not
	/// copied.
	/// </summary>
	public FItemType DeepCopy(FPlayer player = null, FItem item = null)
	{
		FItemType entry = new FItemType();
		entry.ID = ID;
		entry.Class = Class;
		entry.SpawnAsHuman = SpawnAsHuman;
		entry.SpawnAsAI = SpawnAsAI;
		// The new object's list is always null at this point. The source list must exist, so only
		// types that have been loaded can be copied. The Contains check drops duplicates, so [All,
		// A, A] becomes [All, A].
		if (entry.mAbstractTypes == null)
		{
			entry.mAbstractTypes = new System.Collections.Generic.List<int>();
		}
		for (int i = 0; i < mAbstractTypes.Count; i++)
		{
			if (!entry.mAbstractTypes.Contains(mAbstractTypes[i]))
			{
				entry.mAbstractTypes.Add(mAbstractTypes[i]);
			}
		}
		// Copying the flag stops Initialize from resetting the copy if LoadXml is later called on
		// it.
		entry.mInitialized = mInitialized;
		// Passing a player or an item here is what makes the copy Instanced.
		entry.Player = player;
		entry.Item = item;
		entry.Name = Name;
		entry.VisibleName = VisibleName;
		entry.VisualPrefab = VisualPrefab;
		entry.Sprite = Sprite;
		entry.GOTreeName = GOTreeName;
		entry.OverlayVisibleName = OverlayVisibleName;
		entry.ZDepth = ZDepth;
		entry.Visible = Visible;
		entry.AgeRequirement = AgeRequirement;
		entry.Selectable = Selectable;
		entry.Resource = Resource;
		entry.Consumable = Consumable;
		entry.Matchable = Matchable;
		entry.MatchKey = MatchKey;
		entry.Moveable = Moveable;
		entry.Slideable = Slideable;
		entry.TrainStompable = TrainStompable;
		entry.Obstructs = Obstructs;
		entry.Placeable = Placeable;
		entry.ComingSoon = ComingSoon;
		entry.PlaceTerrainUnder = PlaceTerrainUnder;
		entry.MoveableWithType = MoveableWithType;
		entry.DestroyWhenMoved = DestroyWhenMoved;
		entry.Shuffleable = Shuffleable;
		entry.UseToolSoundSet = UseToolSoundSet;
		entry.DamageSoundSet = DamageSoundSet;
		entry.HealSoundSet = HealSoundSet;
		entry.DeathSoundSet = DeathSoundSet;
		entry.CollectSoundSet = CollectSoundSet;
		entry.SpawnSoundSet = SpawnSoundSet;
		entry.ImpactSoundSet = ImpactSoundSet;
		entry.DeathEffect = DeathEffect;
		entry.DeathEffectTime = DeathEffectTime;
		entry.UnlockTransformEffect = UnlockTransformEffect;
		entry.UnlockAnim = UnlockAnim;
		entry.DeathPrizeBoxLootTable = DeathPrizeBoxLootTable;
		entry.PersistentEffect = PersistentEffect;
		entry.PersistentEffectSortZ = PersistentEffectSortZ;
		entry.AnnounceSoundSet = AnnounceSoundSet;
		entry.LockSprite = LockSprite;
		entry.LockSpriteDepthOffset = LockSpriteDepthOffset;
		entry.LockDamageSoundSet = LockDamageSoundSet;
		entry.LockDeathSoundSet = LockDeathSoundSet;
		entry.Locked = Locked;
		entry.LockPoints = LockPoints;
		entry.UnlockTransformType = UnlockTransformType;
		entry.SyncLockSpriteWithHitpoints = SyncLockSpriteWithHitpoints;
		entry.LockSpriteScale = LockSpriteScale;
		entry.LockedAnim = LockedAnim;
		entry.LockedAnimSpeed = LockedAnimSpeed;
		entry.UnlockWithNearbyMatch = UnlockWithNearbyMatch;
		entry.MatchableWhenLocked = MatchableWhenLocked;
		entry.DoTileMatchWhenUsed = DoTileMatchWhenUsed;
		entry.StartCharged = StartCharged;
		entry.MaximumHitpoints = MaximumHitpoints;
		entry.ShowHitpoints = ShowHitpoints;
		entry.DecrementHitpointsOnTileMatch = DecrementHitpointsOnTileMatch;
		entry.AnnounceDamage = AnnounceDamage;
		entry.MinimumRange = MinimumRange;
		entry.MaximumRange = MaximumRange;
		entry.Heal = Heal;
		entry.Damage = Damage;
		entry.DamageLockCount = DamageLockCount;
		entry.OrthogonalAOE = OrthogonalAOE;
		entry.GroupHealRange = GroupHealRange;
		entry.StunTurns = StunTurns;
		entry.AlwaysMoves = AlwaysMoves;
		entry.Lure = Lure;
		entry.SamePlayerDamage = SamePlayerDamage;
		entry.Knockback = Knockback;
		entry.Threat = Threat;
		entry.LootTable = LootTable;
		entry.SleepTurns = SleepTurns;
		entry.Block = Block;
		entry.TakesDamageAsTurns = TakesDamageAsTurns;
		entry.Ices = Ices;
		entry.TurnsLostWhenDestroyed = TurnsLostWhenDestroyed;
		entry.IngameUpgradeType = IngameUpgradeType;
		entry.MobAnnounce = MobAnnounce;
		entry.IgnoreActualDamage = IgnoreActualDamage;
		entry.DiesOnTerrainName = DiesOnTerrainName;
		entry.MoveCost = MoveCost;
		entry.Score = Score;
		if (mCost != null)
		{
			entry.mCost = mCost.DeepCopy();
		}
		entry.StartsUnlocked = StartsUnlocked;
		entry.ValidTeamMemberCheck = ValidTeamMemberCheck;
		entry.Customization = Customization;
		entry.CanCrit = CanCrit;
		entry.TapToLoot = TapToLoot;
		entry.IsBasicResource = IsBasicResource;
		entry.ScaleByItemType = ScaleByItemType;
		entry.ScaleByItemTypeFactor = ScaleByItemTypeFactor;
		entry.CanBeABonusResource = CanBeABonusResource;
		entry.IsPet = IsPet;
		entry.ForcedTriggerName = ForcedTriggerName;

		if (mTools != null)
		{
			entry.mTools = new System.Collections.Generic.List<FToolEntry>();
			for (int i = 0; i < mTools.Count; i++)
			{
				FToolEntry copy = mTools[i].DeepCopy();
				entry.mTools.Add(copy);
			}
		}

		// The stored item names are copied, not resolved types; the copy needs its own FixupLoad
		// to fill Items.
		if (mLoadItems != null)
		{
			entry.mLoadItems = new System.Collections.Generic.List<string>();
			for (int i = 0; i < mLoadItems.Count; i++)
			{
				entry.mLoadItems.Add(mLoadItems[i]);
			}
		}

		if (mBehaviors != null)
		{
			entry.mBehaviors = new System.Collections.Generic.List<FBehaviorEntry>();
			for (int i = 0; i < mBehaviors.Count; i++)
			{
				FBehaviorEntry copy = mBehaviors[i].DeepCopy();
				entry.mBehaviors.Add(copy);
			}
		}

		if (mPowers != null)
		{
			entry.mPowers = new System.Collections.Generic.List<FPowerEntry>();
			for (int i = 0; i < mPowers.Count; i++)
			{
				FPowerEntry copy = mPowers[i].DeepCopy();
				entry.mPowers.Add(copy);
			}
		}

		if (mHitpointLayers != null)
		{
			entry.mHitpointLayers = new System.Collections.Generic.List<FHitpointLayer>();
			for (int i = 0; i < mHitpointLayers.Count; i++)
			{
				FHitpointLayer copy = mHitpointLayers[i].DeepCopy();
				entry.mHitpointLayers.Add(copy);
			}
		}

		if (mStats != null)
		{
			entry.mStats = new System.Collections.Generic.List<FItemStat>();
			for (int i = 0; i < mStats.Count; i++)
			{
				FItemStat copy = mStats[i].DeepCopy();
				entry.mStats.Add(copy);
			}
		}

		return entry;
	}

	// Tool nodes look like this:
	//<Tool Item="Axe" Loot="AxeLootTable" />
	protected FToolEntry ParseToolNode(System.Xml.XmlElement root)
	{
		// Never returns null. A Tool without an Item attribute gets an empty ToolName. DestroyItem
		// is true whenever the attribute exists, even when its value is "false".
		FToolEntry entry = new FToolEntry();
		entry.ToolName = root.GetAttrib("Item", string.Empty);
		entry.LootTable = root.GetAttrib("Loot", string.Empty);
		entry.DestroyItem = root.HasAttribute("DestroyItem");

		return entry;
	}

	// Behavior nodes looks something like this:
	// <Behavior Action="Spawn" ItemType="Eggplant" Frequency="1" Sound="Boopers" Target="" />    <!-- Target is optional, default will spawn around itself -->
	protected FBehaviorEntry ParseBehaviorNode(System.Xml.XmlElement root)
	{
		FBehaviorEntry entry = new FBehaviorEntry();
		// Action falls back to None when it is missing or is not an exact enum name;
		// Enum.IsDefined compares strings case-sensitively.
		string actionAttrib = root.GetAttrib("Action", string.Empty);
		if (!string.IsNullOrEmpty(actionAttrib))
		{
			if (System.Enum.IsDefined(typeof(FBehaviorEntry.Actions), actionAttrib))
			{
				entry.Action = (FBehaviorEntry.Actions)System.Enum.Parse(typeof(FBehaviorEntry.Actions), actionAttrib);
			}
			else
			{
				entry.Action = FBehaviorEntry.Actions.None;
			}
		}
		else
		{
			entry.Action = FBehaviorEntry.Actions.None;
		}

		// Direction behaves differently from Action: a missing value gives None, but a value that
		// is present and misspelled gives Any.
		string directionAttrib = root.GetAttrib("Direction", string.Empty);
		if (!string.IsNullOrEmpty(directionAttrib))
		{
			if (System.Enum.IsDefined(typeof(FBehaviorEntry.Directions), directionAttrib))
			{
				entry.Direction = (FBehaviorEntry.Directions)System.Enum.Parse(typeof(FBehaviorEntry.Directions), directionAttrib);
			}
			else
			{
				entry.Direction = FBehaviorEntry.Directions.Any;
			}
		}
		else
		{
			entry.Direction = FBehaviorEntry.Directions.None;
		}
		entry.ItemType = root.GetAttrib("ItemType", string.Empty);
		entry.Sound = root.GetAttrib("Sound", string.Empty);
		entry.StopAction = root.GetAttrib("StopAction", true);
		// Frequency is -1 when absent, while StopAction defaults to true and InitialDelay to 0.
		entry.Frequency = root.GetAttrib("Frequency", -1);
		entry.Force = root.GetAttrib("Force", false);
		entry.LootTable = root.GetAttrib("LootTable", string.Empty);
		entry.Remove = root.GetAttrib("Remove", false);
		entry.InitialDelay = root.GetAttrib("InitialDelay", 0);
		entry.BehaviorEffect = root.GetAttrib("BehaviorEffect", string.Empty);
		entry.TransformGas = root.GetAttrib("TransformGas", false);

		return entry;
	}

	// Item nodes look like this:
	// <Item Item="EggplantBasket" />
	protected string ParseItemNode(System.Xml.XmlElement root)
	{
		// Returns an empty string, not null, when the Item attribute is missing. LoadXml therefore
		// stores the empty name, and FixupLoad skips it if GetDefaultType finds no type for it.
		string entry = root.GetAttrib("Item", string.Empty);
		return entry;
	}

	// Color nodes look like this:
	// <Color R="1" G="0.5" B="0.25" A="1" />		<!-- RGBA is optional, default 1 -->
	protected UnityEngine.Color ParseColorNode(System.Xml.XmlElement root)
	{
		// Each channel defaults to 1, so an empty Color element gives opaque white and A="0.5"
		// alone gives half-transparent white.
		float r = root.GetAttrib("R", 1f);
		float g = root.GetAttrib("G", 1f);
		float b = root.GetAttrib("B", 1f);
		float a = root.GetAttrib("A", 1f);

		UnityEngine.Color color = new UnityEngine.Color(r, g, b, a);
		return color;
	}

	// Power nodes look something like this:
	// <Power Name="DecrementWater" Mode="Passive" Action="DecrementTarget" Target="Self" Amount="1" Frequency="10">
	//      <Cost Water="50" />											<!-- Cost is optional -->
	//		<ItemType2 Name="Mob Lair" />								<!-- Valid target location for power (ItemType1 is implicit on parent item) -->
	//		<ItemType2 Name="Plain" />
	// </Power>
	protected FPowerEntry ParsePowerNode(System.Xml.XmlElement root)
	{
		FPowerEntry entry = new FPowerEntry();
		entry.ItemType2 = new System.Collections.Generic.List<string>();		// have to create it here since ItemType2 is cloned now and we always use this on input

		entry.Name = root.GetAttrib("Name", string.Empty);

		// Mode, Action and Target each fall back to None when missing or not an exact,
		// case-sensitive enum name.
		string modeAttrib = root.GetAttrib("Mode", string.Empty);
		if (!string.IsNullOrEmpty(modeAttrib))
		{
			if (System.Enum.IsDefined(typeof(FPowerEntry.Modes), modeAttrib))
			{
				entry.Mode = (FPowerEntry.Modes)System.Enum.Parse(typeof(FPowerEntry.Modes), modeAttrib);
			}
			else
			{
				entry.Mode = FPowerEntry.Modes.None;
			}
		}
		else
		{
			entry.Mode = FPowerEntry.Modes.None;
		}

		string actionAttrib = root.GetAttrib("Action", string.Empty);
		if (!string.IsNullOrEmpty(actionAttrib))
		{
			if (System.Enum.IsDefined(typeof(FPowerEntry.Actions), actionAttrib))
			{
				entry.Action = (FPowerEntry.Actions)System.Enum.Parse(typeof(FPowerEntry.Actions), actionAttrib);
			}
			else
			{
				entry.Action = FPowerEntry.Actions.None;
			}
		}
		else
		{
			entry.Action = FPowerEntry.Actions.None;
		}

		string targetAttrib = root.GetAttrib("Target", string.Empty);
		if (!string.IsNullOrEmpty(targetAttrib))
		{
			if (System.Enum.IsDefined(typeof(FPowerEntry.Targets), targetAttrib))
			{
				entry.Target = (FPowerEntry.Targets)System.Enum.Parse(typeof(FPowerEntry.Targets), targetAttrib);
			}
			else
			{
				entry.Target = FPowerEntry.Targets.None;
			}
		}
		else
		{
			entry.Target = FPowerEntry.Targets.None;
		}

		entry.ItemType = root.GetAttrib("ItemType", string.Empty);
		entry.UseContextMenu = root.GetAttrib("UseContextMenu", false);
		entry.Amount = root.GetAttrib("Amount", 0);
		entry.Frequency = root.GetAttrib("Frequency", 1);

		// Animation defaults to Attack, and its ID is registered through FAnimDefManager while
		// parsing.
		string tempAnimation = root.GetAttrib("Animation", "Attack");
		entry.AnimationType = FAnimDefManager.GetOrCreateAnimTypeID(tempAnimation);

		entry.DirectionalAnimation = root.GetAttrib("DirectionalAnimation", false);
		// With DirectionalAnimation set, the base name gets four suffixed IDs; for example,
		// Animation="Swing" registers SwingRight, SwingLeft, SwingUp and SwingDown. Without it,
		// those four fields are not assigned here.
		if (entry.DirectionalAnimation)
		{
			entry.AnimationRightType = FAnimDefManager.GetOrCreateAnimTypeID(tempAnimation + "Right");
			entry.AnimationLeftType = FAnimDefManager.GetOrCreateAnimTypeID(tempAnimation + "Left");
			entry.AnimationUpType = FAnimDefManager.GetOrCreateAnimTypeID(tempAnimation + "Up");
			entry.AnimationDownType = FAnimDefManager.GetOrCreateAnimTypeID(tempAnimation + "Down");
		}
		entry.RotateSprite = root.GetAttrib("RotateSprite", false);
		entry.StartSoundSet = root.GetAttrib("StartSound", string.Empty);
		entry.EndSoundSet = root.GetAttrib("EndSound", string.Empty);
		entry.ToolName = root.GetAttrib("Tool", string.Empty);

		// Localized strings are looked up only for named powers, and Instructions is set to empty.
		// For an unnamed power, VisibleName, Instructions and Details are not assigned here.
		if (!string.IsNullOrEmpty(entry.Name))
		{
			entry.VisibleName = FLoc.GetString("Power." + entry.Name + ".VisibleName", false);
			entry.Instructions = string.Empty;
			entry.Details = FLoc.GetString("Power." + entry.Name + ".Details", false);
		}
		entry.Recharge = root.GetAttrib("Recharge", false);
		entry.TargetAll = root.GetAttrib("TargetAll", false);
		entry.Instant = root.GetAttrib("Instant", false);
		entry.Impale = root.GetAttrib("Impale", false);
		// ImpactEffect is looked up whenever the attribute returns a non-null string, while
		// StartEffect also has to pass FUtil.Valid.
		string tempImpactEffect = root.GetAttrib("ImpactEffect");
		if (tempImpactEffect != null)
		{
			entry.ImpactEffect = FImpactEffectManager.GetImpactEffect(tempImpactEffect);
		}
		string tempStartEffect = root.GetAttrib("StartEffect");
		if (FUtil.Valid(tempStartEffect))
		{
			entry.StartEffect = FImpactEffectManager.GetImpactEffect(tempStartEffect);
		}
		// Defaults when absent: projectile speed 6, one projectile, spread 20.
		entry.ProjectileSpeed = root.GetAttrib("ProjectileSpeed", 6f);
		entry.NumberProjectiles = root.GetAttrib("NumberProjectiles", 1);
		entry.ProjectileSpread = root.GetAttrib("ProjectileSpread", 20f);

		System.Xml.XmlNodeList nodeList = root.ChildNodes;
		foreach (System.Xml.XmlNode node in nodeList)
		{
			if (node.NodeType != System.Xml.XmlNodeType.Element)
			{
				continue;
			}

			System.Xml.XmlElement element = node as System.Xml.XmlElement;
			// A Cost child here is parsed with the same resource rules as a type cost. ItemType2
			// names append in order and empty names are skipped. A later Projectile child replaces
			// an earlier one.
			if (node.Name == cCostNodeName)
			{
				entry.Cost = ParseCost(element);
			}
			else if (node.Name == cItemType2NodeName)
			{
				string entryStr = element.GetAttrib("Name", string.Empty);
				if (!string.IsNullOrEmpty(entryStr))
				{
					entry.ItemType2.Add(entryStr);
				}
			}
			else if (node.Name == cProjectileNodeName)
			{
				entry.ProjectileVD = FVisualDefinition.CreateFromXmlNode(element);
			}
		}

		return entry;
	}

	protected FHitpointLayer ParseHitpointLayerNode(System.Xml.XmlElement root)
	{
		FHitpointLayer entry = new FHitpointLayer();

		// Hitpoints is -1 when absent. Because GetHitpointLayer accepts any threshold at or below
		// the current hitpoints, such a layer matches every hitpoint value of -1 or more.
		entry.Hitpoints = root.GetAttrib("Hitpoints", -1);
		entry.Sprite = root.GetAttrib("Sprite", string.Empty);
		// Same extension rule as LockSprite, so a layer with no Sprite attribute gets ".png".
		if (!entry.Sprite.Contains(".png"))
		{
			entry.Sprite = entry.Sprite + ".png";
		}
		entry.VisualPrefab = root.GetAttrib("VisualPrefab", string.Empty);
		entry.GOTreeName = root.GetAttrib("GOTreeName");

		// Alpha and scale both default to a constant 1, with AlphaTime and ScaleTime of 1 and no
		// random part.
		entry.MinimumAlpha = root.GetAttrib("MinimumAlpha", 1f);
		entry.MaximumAlpha = root.GetAttrib("MaximumAlpha", 1f);
		entry.AlphaTime = root.GetAttrib("AlphaTime", 1f);
		entry.AlphaTimeRandom = root.GetAttrib("AlphaTimeRandom", 0f);
		entry.MinimumScale = root.GetAttrib("MinimumScale", 1f);
		entry.MaximumScale = root.GetAttrib("MaximumScale", 1f);
		entry.ScaleTime = root.GetAttrib("ScaleTime", 1f);
		entry.ScaleTimeRandom = root.GetAttrib("ScaleTimeRandom", 0f);

		return entry;
	}

	// Cost nodes look something like this:
	// <Cost Food="10" Wood="15" Stone="0" />		// all resources are optional, default 0
	protected FResourceBucket ParseCost(System.Xml.XmlElement root)
	{
		// For each known resource type, looks for an attribute with the resource's name and
		// another with the name plus Max. For example, with resources Food, Wood and Stone, <Cost
		// Wood="15" FoodMax="30"/> sets Wood to 15 and Food's maximum to 30. Amounts of 0 or less
		// are never written, while a maximum of 0 is.
		FResourceBucket cost = new FResourceBucket();
		for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; i++)
		{
			int amount = root.GetAttrib(FApp.ResourceManager.ResourceTypes[i].Name, 0);
			if (amount > 0)
			{
				cost.SetAmount(i, amount);
			}

			int max = root.GetAttrib(FApp.ResourceManager.ResourceTypes[i].Name + "Max", -1);
			if (max >= 0)
			{
				cost.SetMaximum(i, max);
			}
		}

		return cost;
	}

	protected void ParseAbstractTypeNode(FItemTypeManager manager, System.Xml.XmlElement root)
	{
		// A missing or empty Name is still passed to the manager, and the resulting ID is added.
		string name = root.GetAttrib("Name", string.Empty);
		int id = manager.GetOrCreateAbstractTypeID(name);
		mAbstractTypes.Add(id);
	}

	protected FItemStat ParseStatNode(System.Xml.XmlElement root)
	{
		FItemStat stat = new FItemStat();
		stat.Name = root.GetAttrib("Name", string.Empty);
		if (!FUtil.Valid(stat.Name))
		{
			return null;
		}
		// Level and MaximumLevel default to 0.
		stat.Level = root.GetAttrib("Level", 0);
		stat.MaximumLevel = root.GetAttrib("MaximumLevel", 0);

		return stat;
	}

	/// <summary>
	/// Must run after every type is loaded. It clears mItems first, so repeated calls don't
	/// duplicate entries, then adds the default type for each stored name. Names with no matching
	/// type are skipped. With no stored names, mItems is left as it was.
	/// </summary>
	public void FixupLoad(FItemTypeManager itm)
	{
		if ((mLoadItems != null) && (mLoadItems.Count > 0))
		{
			if (mItems == null)
			{
				mItems = new System.Collections.Generic.List<FItemType>();
			}
			else
			{
				mItems.Clear();
			}

			for (int i = 0; i < mLoadItems.Count; i++)
			{
				FItemType type = itm.GetDefaultType(mLoadItems[i]);
				if (type != null)
				{
					mItems.Add(type);
				}
			}
		}
	}

	public bool HasTool(string toolName)
	{
		if (mTools == null)
		{
			return false;
		}

		// Compares with ==, which is exact and case-sensitive; the first match wins.
		for (int i = 0; i < mTools.Count; i++)
		{
			if (toolName == mTools[i].ToolName)
			{
				return true;
			}
		}

		return false;
	}

	public FToolEntry GetToolEntry(string toolName)
	{
		if (mTools == null)
		{
			return null;
		}

		// Returns the first entry whose ToolName matches, or null when there are no tools or no
		// match.
		for (int i = 0; i < mTools.Count; i++)
		{
			if (toolName == mTools[i].ToolName)
			{
				return Tools[i];
			}
		}

		return null;
	}

	public bool IsType(int typeID)
	{
		// Needs mAbstractTypes to exist. Every type that went through LoadXml contains the All ID,
		// so asking about All returns true for each loaded type.
		return mAbstractTypes.Contains(typeID);
	}

	public bool IsType(string typeName)
	{
		// Resolves the name through the global FApp.ItemTypeManager, not the manager that was
		// passed to LoadXml.
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		return IsType(typeID);
	}

	public FPowerEntry GetPower(FPowerEntry.Modes mode)
	{
		if (mPowers == null)
		{
			return null;
		}
		// Returns the first power with the mode in XML order; later powers with the same mode are
		// ignored.
		for (int i = 0; i < mPowers.Count; i++)
		{
			if (mPowers[i].Mode == mode)
			{
				return mPowers[i];
			}
		}
		return null;
	}
	public bool HasPower(FPowerEntry.Modes mode)
	{
		return (GetPower(mode) != null);
	}

	public int GetPowerDamage(FPowerEntry.Modes mode)
	{
		// The damage comes from the power's resolved tool type, looked up with a null item, not
		// from this type's own Damage. A missing power or tool type gives 0.
		FPowerEntry power = GetPower(mode);
		if (power == null)
		{
			return 0;
		}
		FItemType tempItemType = power.GetToolType(null);
		if (tempItemType == null)
		{
			return 0;
		}
		return tempItemType.Damage;
	}
	public void SetPowerDamage(FPowerEntry.Modes mode, int v)
	{
		FPowerEntry power = GetPower(mode);
		if (power != null)
		{
			// Writes only when the resolved tool type is Instanced. When that type has no player
			// or item attached, the value is dropped without notice.
			FItemType tempItemType = power.GetToolType(null);
			if ((tempItemType != null) && (tempItemType.Instanced))
			{
				tempItemType.Damage = v;
			}
		}
	}

	public string GetPowerItemType(FPowerEntry.Modes mode)
	{
		FPowerEntry power = GetPower(mode);
		if (power == null)
		{
			return string.Empty;
		}
		return power.ItemType;
	}
	public void SetPowerItemType(FPowerEntry.Modes mode, string v)
	{
		FPowerEntry power = GetPower(mode);
		if (power != null)
		{
			power.ItemType = v;
		}
	}

	public int GetPowerNumberProjectiles(FPowerEntry.Modes mode)
	{
		FPowerEntry power = GetPower(mode);
		if (power == null)
		{
			return 0;
		}
		return power.NumberProjectiles;
	}
	public void SetPowerNumberProjectiles(FPowerEntry.Modes mode, int v)
	{
		FPowerEntry power = GetPower(mode);
		if (power != null)
		{
			power.NumberProjectiles = v;
		}
	}

	/// <summary>
	/// Returns the layer with the highest threshold that does not exceed the given hitpoints. For
	/// example, with thresholds 10, 5 and 1, hitpoints 7 give the 5 layer, 10 gives the 10 layer
	/// and 0 gives null. Among equal thresholds the earliest layer wins, because the comparison is
	/// strict.
	/// </summary>
	public FHitpointLayer GetHitpointLayer(int hitpoints)
	{
		if (mHitpointLayers == null)
		{
			return null;
		}

		FHitpointLayer layer = null;
		for (int i = 0; i < mHitpointLayers.Count; i++)
		{
			if (mHitpointLayers[i].Hitpoints > hitpoints)
			{
				continue;
			}
			if ((layer == null) || (layer.Hitpoints < mHitpointLayers[i].Hitpoints))
			{
				layer = mHitpointLayers[i];
			}
		}
		return layer;
	}

	public FNode CreateVisual(FItem item, UnityEngine.Vector2 visualSize)
	{
		FNode visual = null;

		// A GOTreeName takes precedence over Sprite. With neither, the method returns null before
		// any label is made.
		if (!string.IsNullOrEmpty(GOTreeName))
		{
			FGOTreeInstance instance = FGOTreeManager.Build(GOTreeName, item);
			FGameObjectNode gameObject = new FGameObjectNode(instance.Base, false, instance.BasePrefab);
			gameObject.AnimDef = instance.AnimDef;
			gameObject.AnchorX = instance.AnchorOffset.x;
			gameObject.AnchorY = instance.AnchorOffset.y;
			gameObject.CanonicalSizeX = instance.CanonicalSize.x;
			gameObject.CanonicalSizeY = instance.CanonicalSize.y;
			gameObject.sortZ = 0;
			// Scales only when the widths differ; for example, a canonical width of 64 with a
			// requested width of 128 gives Scale 2. Height follows the same factor, since only X
			// is compared.
			if (UnityEngine.Mathf.Abs(instance.CanonicalSize.x - visualSize.x) > float.Epsilon)
			{
				gameObject.Scale = visualSize.x / instance.CanonicalSize.x;
			}
			visual = gameObject;
		}
		else if (FUtil.Valid(Sprite))
		{
			FSprite sprite = new FSprite(Sprite);
			// NOTE: This is a bit of a hack, but it appears to work well.
			if (FApp.World != null)
			{
				// When a world exists, the sprite is sized to the default tile size. The scale is
				// then taken relative to the default tile width, so a requested width equal to
				// cDefaultTileSize.x leaves Scale unset.
				sprite.Width = FWorld.cDefaultTileSize.x;
				sprite.Height = FWorld.cDefaultTileSize.y;
			}
			if (UnityEngine.Mathf.Abs(FWorld.cDefaultTileSize.x - visualSize.x) > float.Epsilon)
			{
				sprite.Scale = visualSize.x / FWorld.cDefaultTileSize.x;
			}
			sprite.sortZ = 0;
			visual = sprite;
		}
		else
		{
			return null;	// no visual can be created
		}

		if (OverlayVisibleName)
		{
			// Names longer than 10 characters are broken at every space, so "Giant Eggplant" (14
			// characters) becomes two lines. Shorter names stay on one line.
			string name = string.Copy(VisibleName);
			if (name.Length > 10)
			{
				name = name.Replace(" ", "\n");
			}
			FLabel label = new FLabel("DimboBodyStroke", name);
			label.PointSize = 20f;
			// The label is constrained to the current world's tile size when a world exists,
			// otherwise to the default tile size, and is centered on both axes.
			label.AddSimpleConstraintX((FApp.World != null) ? FApp.World.TileSize.x : FWorld.cDefaultTileSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
			label.AddSimpleConstraintY((FApp.World != null) ? FApp.World.TileSize.y : FWorld.cDefaultTileSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
			label.ClipAndWrap(true);
			visual.AddChild(label);
		}

		return visual;
	}

	public virtual int GetDefaultDamageAmount()				// how much damage does this item type do by default when used by a player?
	{
		// Prefers the Automatic power and falls back to Manual. Unlike GetPowerDamage, it resolves
		// the tool with this type's own Item. It returns 0 when no power or tool type is found.
		FPowerEntry power = GetPower(FPowerEntry.Modes.Automatic);
		if (power == null)
		{
			power = GetPower(FPowerEntry.Modes.Manual);
		}
		if (power == null)
		{
			return 0;
		}
		FItemType tempItemType = power.GetToolType(Item);
		if (tempItemType == null)
		{
			return 0;
		}
		return tempItemType.Damage;
	}

	public void Unlock()
	{
		// Unlock and new-flag state live in FApp.PlayerData keyed by Name, so every copy of a type
		// with the same Name shares them.
		FApp.PlayerData.UnlockUnit(this.Name);
	}
	public bool IsUnlocked()
	{
		return (FApp.PlayerData.IsUnitUnlocked(this.Name));
	}
	public bool IsNew()
	{
		return FApp.PlayerData.IsUnitNew(this.Name);
	}
	public void SetNew(bool v)
	{
		FApp.PlayerData.SetUnitNew(this.Name, v);
	}


	/// <summary>
	/// Stats from Stat children. They are appended across loads, and DeepCopy gives each copy its
	/// own entries.
	/// </summary>
	protected System.Collections.Generic.List<FItemStat> mStats;

	public int GetNumberStats()
	{
		if (mStats == null)
		{
			return 0;
		}
		return mStats.Count;
	}
	public FItemStat GetStat(int index)
	{
		if (mStats == null)
		{
			return null;
		}
		// An index out of range returns null instead of throwing.
		if ((index < 0) || (index >= mStats.Count))
		{
			return null;
		}
		return mStats[index];
	}

	public int GetStatLevel(string name)
	{
		if (mStats == null)
		{
			return 0;
		}
		// Returns the first stat with a matching name. A missing name also gives 0, so it cannot
		// be told apart from a stat at level 0.
		for (int i = 0; i < mStats.Count; i++)
		{
			if (mStats[i].Name == name)
			{
				return mStats[i].Level;
			}
		}
		return 0;
	}
	public void SetStatLevel(string name, int v)
	{
		if (mStats == null)
		{
			return;
		}
		// The loop does not break, so every stat with that name is set. An unknown name changes
		// nothing, and no stat is added.
		for (int i = 0; i < mStats.Count; i++)
		{
			if (mStats[i].Name == name)
			{
				mStats[i].Level = v;
			}
		}
	}

	/// <summary>
	/// Overwrites MaximumHitpoints and Damage with the referenced type's values times
	/// ScaleByItemTypeFactor. For example, another type with 12 hitpoints and 8 damage at factor
	/// 0.5 gives 6 and 4. Nothing changes when ScaleByItemType is null or names no known type.
	/// </summary>
	public void ProcessScaleByItemType()
	{
		if (ScaleByItemType == null)
		{
			return;
		}
		// Scales from the manager's default type of that name, not from any instanced copy.
		FItemType otherItemType = FApp.ItemTypeManager.GetDefaultType(ScaleByItemType);
		if (otherItemType == null)
		{
			return;
		}

		// Mathf.Round sends exact halves to the even integer, so 5 hitpoints at factor 0.5 (2.5)
		// become 2, and 12 at factor 0.05 (0.6) becomes 1.
		MaximumHitpoints = (int)UnityEngine.Mathf.Round((float)otherItemType.MaximumHitpoints * ScaleByItemTypeFactor);
		// Hitpoints are floored at 1 but Damage is not, so a factor of 0 gives 1 hitpoint and 0
		// damage.
		if (MaximumHitpoints <= 0)
		{
			MaximumHitpoints = 1;
		}
		Damage = (int)UnityEngine.Mathf.Round((float)otherItemType.Damage * ScaleByItemTypeFactor);
	}
}
