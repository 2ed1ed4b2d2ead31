/*
 * Tracks how much of each resource type a bucket holds, with one FResourceEntry per type taken
 * from FApp.ResourceManager when the bucket is built. Entries are addressed by list index, and the
 * name overloads look a type up through the manager and then index by its ID, so they rely on type
 * IDs matching list positions. Every write goes through SetAmount, which clamps to zero and to the
 * caps, and PayAmount checks a whole cost bucket before subtracting any of it.
 */
using System.Collections.Generic;

public class FResourceEntry
{
	// constructors
	public FResourceEntry()
	{
	}
	
	// accessors
	public int ID
	{
		// An entry without a type reports -1 instead of throwing.
		get
		{
			if (Type == null)
			{
				return -1;
			}
			return Type.ID;
		}
	}
	
	public FResourceType Type { get; set; }
	public int Amount { get; set; }
	/// <summary>
	/// Per-entry cap; a negative value, such as the -1 set on creation, means no cap at this level.
	/// </summary>
	public int Maximum { get; set; }
}

public class FResourceBucket
{
	protected List<FResourceEntry> mResources;
	
	// constructors
	public FResourceBucket()
	{
		mResources = null;
		
		// init
		Initialize();
	}
	
	// accessors
	public int NumberResources
	{
		get { return FApp.ResourceManager.ResourceTypes.Count; }
	}
	
	public List<FResourceEntry> Resources
	{
		get { return mResources; }
	}

	// methods
	public void Initialize()
	{
		// A second call only zeroes amounts and keeps the existing entries and their caps.
		if (mResources != null)
		{
			for (int i = 0; i < mResources.Count; ++i)
			{
				mResources[i].Amount = 0;
			}
		}
		else
		{
			mResources = new List<FResourceEntry>();
			for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; i++)
			{
				FResourceType type = FApp.ResourceManager.GetType(i);
				// Types the manager returns as null get no entry, which makes the list shorter
				// than the type count.
				if (type == null)
				{
					continue;
				}
				FResourceEntry entry = new FResourceEntry();
				entry.Type = type;
				entry.Amount = 0;
				entry.Maximum = -1;
				mResources.Add(entry);
			}
		}
	}
	
	public FResourceBucket DeepCopy()
	{
		FResourceBucket b = new FResourceBucket();
		// Copies by index into a freshly built bucket, so both must have been built from the same
		// type list.
		for (int i = 0; i < mResources.Count; i++)
		{
			b.mResources[i].Amount = mResources[i].Amount;
			b.mResources[i].Maximum = mResources[i].Maximum;
		}
		return b;
	}
	
	public void ClearAmounts()
	{
		for (int i = 0; i < mResources.Count; i++)
		{
			mResources[i].Amount = 0;
		}
	}
	
	/// <summary>
	/// Returns the index of the first entry with a positive amount, or -1 when all amounts are
	/// zero.
	/// </summary>
	public int GetPrimaryResourceID()
	{
		for (int i = 0; i < mResources.Count; i++)
		{
			if (mResources[i].Amount > 0)
			{
				return i;
			}
		}
		return -1;
	}
	
	public int GetTotalAmount()
	{
		int v = 0;
		for (int i = 0; i < mResources.Count; i++)
		{
			v += mResources[i].Amount;
		}
		return v;
	}
	
	public int GetAmount(int id)
	{
		if (id < 0 || id >= mResources.Count)
		{
			return 0;
		}
		return mResources[id].Amount;
	}
	
	public int GetAmount(string name)
	{
		FResourceType type = FApp.ResourceManager.GetType(name);
		if (type == null)
		{
			return 0;
		}
		return GetAmount(type.ID);
	}
	
	public bool IsMaxed(int id)
	{
		if (id < 0 || id >= mResources.Count)
		{
			return false;
		}
		// Reaching either the entry's own cap or the type's cap counts as maxed.
		if (mResources[id].Maximum >= 0 && mResources[id].Amount >= mResources[id].Maximum)
		{
			return true;
		}
		if (mResources[id].Type.Maximum >= 0 && mResources[id].Amount >= mResources[id].Type.Maximum)
		{
			return true;
		}
		return false;
	}

	public bool IsMaxed(string name)
	{
		FResourceType type = FApp.ResourceManager.GetType(name);
		if (type == null)
		{
			return false;
		}
		return IsMaxed(type.ID);
	}
	
	public bool SetAmount(int id, int v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			mResources[id].Amount = v;
			// Only the first cap that is exceeded applies: with Maximum 5 and Type.Maximum 3,
			// setting 8 yields 5, because the type cap is checked only when the entry cap was not
			// exceeded.
			if (mResources[id].Amount < 0)
			{
				mResources[id].Amount = 0;
			}
			else if (mResources[id].Maximum >= 0 && mResources[id].Amount > mResources[id].Maximum)
			{
				mResources[id].Amount = mResources[id].Maximum;
			}
			else if (mResources[id].Type.Maximum >= 0 && mResources[id].Amount > mResources[id].Type.Maximum)
			{
				mResources[id].Amount = mResources[id].Type.Maximum;
			}
			return true;
		}
		return false;
	}
	
	public bool SetAmount(string name, int v)
	{
		FResourceType type = FApp.ResourceManager.GetType(name);
		if (type == null)
		{
			return false;
		}
		return SetAmount(type.ID, v);
	}
	
	public bool AdjustAmount(int id, int v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			// Goes through SetAmount so the result is clamped, and a drop below zero ends at 0.
			return SetAmount(id, mResources[id].Amount + v);
		}
		return false;
	}
	
	public bool AdjustAmount(string name, int v)
	{
		FResourceType type = FApp.ResourceManager.GetType(name);
		if (type == null)
		{
			return false;
		}
		return AdjustAmount(type.ID, v);
	}
	
	public bool SetMaximum(string name, int v)
	{
		FResourceType type = FApp.ResourceManager.GetType(name);
		if (type == null)
		{
			return false;
		}
		return SetMaximum(type.ID, v);
	}
	
	public bool SetMaximum(int id, int v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			mResources[id].Maximum = v;
			return true;
		}
		return false;
	}
	
	public bool CanPayAmount(FResourceBucket b)
	{
		for (int i = 0; i < mResources.Count; ++i)
		{
			// Only positive costs are checked, and ids past the end of b read as 0 and pass.
			int amount = b.GetAmount(i);
			if (amount > 0 && GetAmount(i) < amount)
			{
				return false;
			}
		}
		return true;
	}
	
	public bool CanPayAmount(int id, int amount)
	{
		// An out-of-range id reads as 0, so only amounts of 0 or less pass.
		return GetAmount(id) >= amount;
	}
	
	public bool PayAmount(FResourceBucket b)
	{
		// Checking first keeps a failed payment from subtracting any resource.
		if (!CanPayAmount(b))
		{
			return false;
		}
		for (int i = 0; i < mResources.Count; ++i)
		{
			AdjustAmount(i, -b.GetAmount(i));
		}
		return true;
	}
	
	public bool PayAmount(int id, int amount)
	{
		if (!CanPayAmount(id, amount))
		{
			return false;
		}
		AdjustAmount(id, -amount);
		return true;
	}
}
