/*
 * Generic upgrade effect that changes one public property of a T object through reflection.
 * LoadXml parses the operation, caches the property's getter and setter, and reads one value,
 * rejecting type combinations that Apply cannot combine. Apply(T) reads the current value,
 * combines it with the stored value for Add or Multiply, and writes the result back through the
 * setter.
 */
using System.Reflection;
using System.Xml;

using UnityEngine;

public class FUpgradeEffectProperty<T> : FUpgradeEffect
{
	protected MethodInfo mGetMethodInfo;
	protected MethodInfo mSetMethodInfo;
	protected object mValue;
	protected UpgradeEffectOps mOp;
	
	public FUpgradeEffectProperty()
	{
	}
	
	public override bool LoadXml(XmlElement root)
	{
		string opName = root.GetAttrib("Op");
		if(!FUtil.EnumTryParse<UpgradeEffectOps>(opName, ref mOp))
		{
			return false;
		}

		string propertyName = root.GetAttrib("Property");
		if(propertyName == null)
		{
			return false;
		}
		
		// The property must exist on T and have both a public getter and a public setter.
		PropertyInfo p = typeof(T).GetProperty(propertyName);
		if(p == null)
		{
			return false;
		}
		
		mGetMethodInfo = p.GetGetMethod();
		if(mGetMethodInfo == null)
		{
			return false;
		}
		
		mSetMethodInfo = p.GetSetMethod();
		if(mSetMethodInfo == null)
		{
			return false;
		}

		// Value attributes are read in the order float, int, bool, string, so a later one that is
		// present overrides an earlier one. If none is present, the load fails.
		float valFloat = 0.0f;
		if(root.GetAttrib("ValueFloat", out valFloat))
		{
			mValue = valFloat;
		}

		int valInt = 0;
		if(root.GetAttrib("ValueInt", out valInt))
		{
			mValue = valInt;
		}

		bool valBool = false;
		if(root.GetAttrib("ValueBool", out valBool))
		{
			mValue = valBool;
		}

		string valString = root.GetAttrib("ValueString");
		if(valString != null)
		{
			mValue = valString;
		}
		
		if(mValue == null)
		{
			return false;
		}
		
		// Set needs an exact type match with the property, so a ValueInt cannot set a float
		// property. Add and Multiply need both the property and the value to be int or float.
		if(mOp == UpgradeEffectOps.Set)
		{
			if(mValue.GetType() != mGetMethodInfo.ReturnType)
			{
				return false;
			}
		}
		else
		{
			if((mGetMethodInfo.ReturnType != typeof(int)) && (mGetMethodInfo.ReturnType != typeof(float)))
			{
				return false;
			}

			if((mValue.GetType() != typeof(int)) && (mValue.GetType() != typeof(float)))
			{
				return false;
			}
		}

		return true;
	}
	
	public virtual void Apply(T target)
	{
		object newValue = null;
		
		switch(mOp)
		{
		case UpgradeEffectOps.Set:
			newValue = mValue;
			break;
			
		case UpgradeEffectOps.Add:
			if(mGetMethodInfo.ReturnType == typeof(float))
			{
				if(mValue.GetType() == typeof(float))
				{
					float sum = (float)GetProperty(target);
					sum += (float)mValue;
					newValue = sum;
				}
				else
				{
					float sum = (float)GetProperty(target);
					sum += (int)mValue;
					newValue = sum;
				}
			}
			else if(mGetMethodInfo.ReturnType == typeof(int))
			{
				if(mValue.GetType() == typeof(int))
				{
					int sum = (int)GetProperty(target);
					sum += (int)mValue;
					newValue = sum;
				}
				else
				{
					// An int property with a float value is computed in float and then rounded.
					// For example, 7 plus 0.4 gives 7.4, which rounds to 7.
					float sum = (int)GetProperty(target);
					sum += (float)mValue;
					newValue = Mathf.RoundToInt(sum);
				}
			}
			break;
			
		case UpgradeEffectOps.Multiply:
			if(mGetMethodInfo.ReturnType == typeof(float))
			{
				if(mValue.GetType() == typeof(float))
				{
					float product = (float)GetProperty(target);
					product *= (float)mValue;
					newValue = product;
				}
				else
				{
					float product = (float)GetProperty(target);
					product *= (int)mValue;
					newValue = product;
				}
			}
			else if(mGetMethodInfo.ReturnType == typeof(int))
			{
				if(mValue.GetType() == typeof(int))
				{
					int product = (int)GetProperty(target);
					product *= (int)mValue;
					newValue = product;
				}
				else
				{
					float product = (int)GetProperty(target);
					product *= (float)mValue;
					newValue = Mathf.RoundToInt(product);
				}
			}
			break;
		}
		
		// Null only when the op matched no branch, in which case the target is left untouched.
		if(newValue == null)
		{
			return;
		}
		
		SetProperty(target, newValue);
	}

	/// <summary>
	/// Both accessors call the cached MethodInfo through FUtil.SafeInvoke.
	/// </summary>
	public void SetProperty(object target, object value)
	{
		FUtil.SafeInvoke(mSetMethodInfo, target, new object[] { value });
	}
	
	public object GetProperty(object target)
	{
		return FUtil.SafeInvoke(mGetMethodInfo, target, null);
	}
}
