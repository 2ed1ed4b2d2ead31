using System;
using System.Collections.Generic;

[Serializable]
public class FToolEntry
{
    // the tool name
    public string ToolName;

    // The loot table to roll
    public string LootTable;

    // Whether the item should be destroyed on use
    public bool DestroyItem;

    public FToolEntry()
    {
    }

    public FToolEntry DeepCopy()
    {
        return new FToolEntry()
        {
            ToolName = this.ToolName,
            LootTable = this.LootTable,
            DestroyItem = this.DestroyItem
        };
    }
}

[Serializable]
public class FItemStat
{
    // The name of the item stat
    public string Name;

    // The current level
    public int Level;

    // The max level
    public int MaximumLevel;

    public FItemStat()
    {
    }

    public FItemStat DeepCopy()
    {
        return new FItemStat()
        {
            Name = this.Name,
            Level = this.Level,
            MaximumLevel = this.MaximumLevel
        };
    }
}

[Serializable]
public class FHitpointLayer
{
    // The number of hitpoints of the layer
    public int Hitpoints;

    // The tile sprite of the layer
    public string Sprite;

    // The prefab name of the GameObject containing the visual
    public string VisualPrefab;

    // The name of the child GameObject to use for this layer
    public string GOTreeName;

    // The alpha range to pulse through for the layer
    public float MinimumAlpha;
    public float MaximumAlpha;
    public float AlphaTime;

    // How much of the alpha time may be altered
    public float AlphaTimeRandom;

    // The scale range to pulse through fo the layer
    public float MinimumScale;
    public float MaximumScale;
    public float ScaleTime;

    // How much of the scale time may be altered
    public float ScaleTimeRandom;

    public FHitpointLayer()
    {
    }

    public FHitpointLayer DeepCopy()
    {
        return new FHitpointLayer()
        {
            Hitpoints = this.Hitpoints,
            Sprite = this.Sprite,
            VisualPrefab = this.VisualPrefab,
            GOTreeName = this.GOTreeName,
            MinimumAlpha = this.MinimumAlpha,
            MaximumAlpha = this.MaximumAlpha,
            AlphaTime = this.AlphaTime,
            AlphaTimeRandom = this.AlphaTimeRandom,
            MinimumScale = this.MinimumScale,
            MaximumScale = this.MaximumScale,
            ScaleTime = this.ScaleTime,
            ScaleTimeRandom = this.ScaleTimeRandom
        };
    }
}

[Serializable]
public class FBehaviorEntry
{
    // Behavior actions
    public enum Actions
    {
        None,
        Move,
        Spawn,
        AutomaticPower
    }

    public enum Directions
    {
        None,
        Any,
        Up,
        Down,
        Left,
        Right,
        Last,
        CurrentTile,
        Target,
        TargetType
    }

    // The action to carry out
    public Actions Action;

    // The direction to move in
    public Directions Direction;

    // The sound set to use for the action
    public string Sound;

    // The item type to spawn
    public string ItemType;

    // Whether the action stops
    public bool StopAction;

    // The frequency of action occurence
    public int Frequency;

    // Force spawn or move even if blocked
    public bool Force;

    // The loot table to roll on spawn
    public string LootTable;

    // Whether to remove the item when it finishes the given action
    public bool Remove;

    // The initial delay
    public int InitialDelay;

    // The behavior effect for the action
    public string BehaviorEffect;

    // Whether gas should be transformed
    public bool TransformGas;

    public FBehaviorEntry()
    {
    }

    public FBehaviorEntry DeepCopy()
    {
        return new FBehaviorEntry()
        {
            Action = this.Action,
            Direction = this.Direction,
            Sound = this.Sound,
            ItemType = this.ItemType,
            StopAction = this.StopAction,
            Frequency = this.Frequency,
            Force = this.Force,
            LootTable = this.LootTable,
            Remove = this.Remove,
            InitialDelay = this.InitialDelay,
            BehaviorEffect = this.BehaviorEffect,
            TransformGas = this.TransformGas
        };
    }
}

[Serializable]
public class FPowerEntry
{
    // Power modes
    public enum Modes
    {
        None,
        Manual,
        Automatic,
        Passive
    }

    // Power actions
    public enum Actions
    {
        None,
        Attack,
        Work,
        ResourceBonus,
        ResourceTrickle,
        Heal,
        Convert,
        Spawn,
    }

    // Power targets
    public enum Targets
    {
        None,
        Column,
        Row,
        Neighbors,
        Map,
        PickNeighbors,
        PickTargetAny,
        PickTargetColumn,
        PickTargetDirection,
        PickTargetLast
    }

    // the power mode
    public Modes Mode;

    // The power action
    public Actions Action;

    // The resource cost
    public FResourceBucket Cost;

    // The power's target type
    public Targets Target;

    // The item type to spawn
    public string ItemType;

    // The alternate item types to spawn
    public List<string> ItemType2;

    // Whether to use the context menu to select an item type
    public bool UseContextMenu;

    // The amount involved in the given action
    public int Amount;

    // The frequency of power application
    public int Frequency;

    // The projectile's visual definition
    public FVisualDefinition ProjectileVD;

    public int AnimationType;

    public int AnimationRightType;

    public int AnimationLeftType;

    public int AnimationUpType;

    public int AnimationDownType;

    // Whether the traveling animation for the projectile might be directional
    public bool DirectionalAnimation;

    // Whether the projectile's sprite is rotated
    public bool RotateSprite;

    // The projectile's starting sound set
    public string StartSoundSet;

    // The projectile's ending sound set
    public string EndSoundSet;

    // The name of the tool required to use this power
    public string ToolName;

    // The name of this power
    public string Name;

    // How the name should visually appear
    public string VisibleName;

    // The instructions text
    public string Instructions;

    // The power details text
    public string Details;

    // Whether the power is recharged
    public bool Recharge;

    // Whether the power should apply to every target
    public bool TargetAll;

    // Whether the power should apply its effects instantly
    public bool Instant;

    public bool Impale;

    // The visual effect on impact
    public FImpactEffect ImpactEffect;

    // The visual effect at the start
    public FImpactEffect StartEffect;

    // How fast the projectile travels
    public float ProjectileSpeed;

    // How many attack projectiles to create
    public int NumberProjectiles;

    // How far the multiple attack projectiles will spread out
    public float ProjectileSpread;

    public FPowerEntry()
    {
    }

    public bool PickTarget
    {
        get
        {
            return this.Target == Targets.PickTargetAny ||
                   this.Target == Targets.PickTargetColumn ||
                   this.Target == Targets.PickTargetDirection ||
                   this.Target == Targets.PickTargetLast ||
                   this.Target == Targets.PickNeighbors;
        }
    }

    public FItemType GetToolType(FItem owner = null)
    {
        // Get the tool
        return FApp.ItemTypeManager.GetDefaultType(this.ToolName);
    }

    public FPowerEntry DeepCopy()
    {
        FPowerEntry pe = new FPowerEntry();
        pe.Mode = this.Mode;
        pe.Action = this.Action;
        if (this.Cost != null)
        {
            pe.Cost = this.Cost.DeepCopy();
        }
        pe.Target = this.Target;
        pe.ItemType = this.ItemType;
        pe.ItemType2 = new List<string>();
        for (int i = 0; i < this.ItemType2.Count; i++)
        {
            pe.ItemType2.Add(this.ItemType2[i]);
        }
        pe.UseContextMenu = this.UseContextMenu;
        pe.Amount = this.Amount;
        pe.Frequency = this.Frequency;
        if (this.ProjectileVD != null)
        {
            pe.ProjectileVD = this.ProjectileVD.DeepCopy();
        }
        else
        {
            pe.ProjectileVD = null;
        }
        pe.AnimationType = this.AnimationType;
        pe.AnimationRightType = this.AnimationRightType;
        pe.AnimationLeftType = this.AnimationLeftType;
        pe.AnimationUpType = this.AnimationUpType;
        pe.AnimationDownType = this.AnimationDownType;
        pe.DirectionalAnimation = this.DirectionalAnimation;
        pe.RotateSprite = this.RotateSprite;
        pe.StartSoundSet = this.StartSoundSet;
        pe.EndSoundSet = this.EndSoundSet;
        pe.ToolName = this.ToolName;
        pe.Name = this.Name;
        pe.VisibleName = this.VisibleName;
        pe.Instructions = this.Instructions;
        pe.Details = this.Details;
        pe.Recharge = this.Recharge;
        pe.TargetAll = this.TargetAll;
        pe.Instant = this.Instant;
        pe.Impale = this.Impale;
        pe.ImpactEffect = this.ImpactEffect;
        pe.StartEffect = this.StartEffect;
        pe.ProjectileSpeed = this.ProjectileSpeed;
        pe.NumberProjectiles = this.NumberProjectiles;
        pe.ProjectileSpread = this.ProjectileSpread;
        return pe;
    }
}
