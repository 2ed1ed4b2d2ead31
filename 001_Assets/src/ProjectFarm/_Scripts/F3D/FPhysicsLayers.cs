using UnityEngine;
using System;

public class FPhysicsLayers
{
    /// <summary>
    /// Init looks each name up as a project layer name, so names must match the project's layer
    /// names; IgnoreRaycast is looked up as "Ignore Raycast".
    /// </summary>
    public enum Layers { Default, TransparentFX, IgnoreRaycast, Water, UI, Ground, Hero }
    protected const int cLayerMax = 32;

	/// <summary>
	/// Both arrays are null until Init runs, so every accessor below must wait for Init.
	/// </summary>
	protected static int[]	mLayerIndices;
	protected static int[]	mLayerCollisionMasks;

	public static int DefaultIndex { get { return mLayerIndices[(int)Layers.Default]; } }
	public static int TransparentFXIndex { get { return mLayerIndices[(int)Layers.TransparentFX]; } }
	public static int IgnoreRaycastIndex { get { return mLayerIndices[(int)Layers.IgnoreRaycast]; } }
	public static int WaterIndex { get { return mLayerIndices[(int)Layers.Water]; } }
	public static int UIIndex { get { return mLayerIndices[(int)Layers.UI]; } }
	public static int GroundIndex { get { return mLayerIndices[(int)Layers.Ground]; } }
	public static int HeroIndex { get { return mLayerIndices[(int)Layers.Hero]; } }

	public static int	GetLayerIndex(Layers layer) { return mLayerIndices[(int)layer]; }
	/// <summary>
	/// Returns a single-bit mask, e.g. a layer at index 8 gives 1 &lt;&lt; 8 = 256.
	/// </summary>
	public static int	GetLayerMask(Layers layer) { return 1 << GetLayerIndex(layer); }

	public static int	GetLayerCollisionMask(Layers layer)
	{
		int		index = GetLayerIndex(layer);
		return GetLayerCollisionMaskByIndex(index);
	}
	
	public FPhysicsLayers() { }
	
	public static int	GetLayerCollisionMaskByIndex(int index)
	{
		// The index is a Unity layer number from 0 to 31, not a Layers value.
		return mLayerCollisionMasks[index];
	}
	
	public static void	Init()
	{
		// setup layer indices
		string[]	layerNames = Enum.GetNames(typeof(Layers));
		int			count = layerNames.Length;
		
		mLayerIndices = new int[count];
		
		for (int i = 0; i < count; ++i)
		{
			mLayerIndices[i] = LayerMask.NameToLayer(i == (int)Layers.IgnoreRaycast ? "Ignore Raycast" : layerNames[i]);
		}
		
		// setup collision masks for each layer
		mLayerCollisionMasks = new int[cLayerMax];

		// The masks are a snapshot taken when Init runs; later changes to the physics ignore
		// settings are not picked up until Init is called again.
		for (int i = 0; i < cLayerMax; ++i)
		{
			int		mask = 0;
			
			for (int j = 0; j < cLayerMax; ++j)
			{
				if (Physics.GetIgnoreLayerCollision(i, j))
					continue;
				
				// Bit j is set when layer i collides with layer j.
				mask |= 1 << (j & 31);
			}
			
			mLayerCollisionMasks[i] = mask;
		}
	}
}
