// Node actions that tween one public property of their node (found by name) over a duration with a GoKit ease.
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Start finds the property by reflection, lets the subclass read the start value, then each Update
/// applies an eased fraction of the change. The last step always applies exactly 1.
/// </summary>
public abstract class FNodeActionTweenPropertyBase : FNodeAction
{
	protected float mDuration;
	protected string mPropertyName;
	protected GoEaseType mEaseType;
	protected float mElapsed;
	/// <summary>
	/// Resolved again on every Start against the target's runtime type.
	/// </summary>
	protected PropertyInfo mProperty;
	
	public FNodeActionTweenPropertyBase(float duration, string propertyName, GoEaseType easeType)
	{
		mDuration = duration;
		mPropertyName = propertyName;
		mEaseType = easeType;
	}
	
	public string PropertyName
	{
		get {return mPropertyName;}
	}
	
	public float Duration
	{
		get {return mDuration;}
	}
	
	public override void Start()
	{
		base.Start();
		
		// FindProperty throws ArgumentException when no matching property exists, so a bad name
		// fails at Start.
		mProperty = FindProperty(mTarget.GetType(), mPropertyName);
		mElapsed = 0.0f;
		BeginTween();
		
		// A duration of zero or less jumps straight to the end value inside Start.
		if(mDuration <= 0.0f)
		{
			ApplyTween(1.0f);
			Finish();
		}
	}
	
	public override void Update(float deltaTime)
	{
		if(!mIsRunning) return;
		
		mElapsed += deltaTime;
		// The last step writes fraction 1 instead of the eased value, so the end value comes out
		// exact even with overshooting eases.
		if(mElapsed >= mDuration)
		{
			ApplyTween(1.0f);
			Finish();
			return;
		}
		
		// The GoKit ease takes (time, start, change, duration); with start 0 and change 1 it
		// yields the fraction. A linear ease at 0.25 of 1 second gives 0.25.
		ApplyTween(GoTweenUtils.easeFunctionForType(mEaseType)(mElapsed, 0.0f, 1.0f, mDuration));
	}
	
	//reads the start value of the property
	protected abstract void BeginTween();
	
	//sets the property to the value at this eased fraction (0 is the start value, 1 the end value, Back eases go beyond)
	protected abstract void ApplyTween(float fraction);
	
	protected object GetValue()
	{
		return mProperty.GetValue(mTarget, null);
	}
	
	protected void SetValue(object value)
	{
		mProperty.SetValue(mTarget, value, null);
	}
	
	//the most derived public read/write property of that name (a property hidden with 'new' is not ambiguous)
	protected static PropertyInfo FindProperty(Type type, string name)
	{
		// The walk goes up from the runtime type, and DeclaredOnly looks at one level at a time,
		// so the first match is the most derived. Indexers and read-only or write-only properties
		// are skipped.
		for(Type t = type; t != null; t = t.BaseType)
		{
			PropertyInfo info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if(info != null && info.CanRead && info.CanWrite && info.GetIndexParameters().Length == 0)
			{
				return info;
			}
		}
		
		throw new ArgumentException("FNodeAction: " + type.Name + " has no public read/write property " + name);
	}
}

public class FNodeActionTweenPropertyToFloat : FNodeActionTweenPropertyBase
{
	protected float mStartValue;
	protected float mEndValue;
	
	public FNodeActionTweenPropertyToFloat(float duration, string propertyName, float endValue, GoEaseType easeType = GoEaseType.Linear)
		: base(duration, propertyName, easeType)
	{
		mEndValue = endValue;
	}
	
	protected override void BeginTween()
	{
		// Unboxing needs the property's type to be exactly float; any other type throws
		// InvalidCastException.
		mStartValue = (float)GetValue();
	}
	
	protected override void ApplyTween(float fraction)
	{
		// With a start of 10, an end of 30 and a fraction of 0.5, this sets 20.
		SetValue(mStartValue + (mEndValue - mStartValue) * fraction);
	}
}

public class FNodeActionTweenPropertyByFloat : FNodeActionTweenPropertyBase
{
	protected float mStartValue;
	protected float mChange;
	
	public FNodeActionTweenPropertyByFloat(float duration, string propertyName, float change, GoEaseType easeType = GoEaseType.Linear)
		: base(duration, propertyName, easeType)
	{
		mChange = change;
	}
	
	protected override void BeginTween()
	{
		// The change is relative to the value at Start: a start of 5 and a change of -2 end at 3.
		mStartValue = (float)GetValue();
	}
	
	protected override void ApplyTween(float fraction)
	{
		SetValue(mStartValue + mChange * fraction);
	}
}

public class FNodeActionTweenPropertyToColor : FNodeActionTweenPropertyBase
{
	protected Color mStartValue;
	protected Color mEndValue;
	
	public FNodeActionTweenPropertyToColor(float duration, string propertyName, Color endValue, GoEaseType easeType = GoEaseType.Linear)
		: base(duration, propertyName, easeType)
	{
		mEndValue = endValue;
	}
	
	protected override void BeginTween()
	{
		mStartValue = (Color)GetValue();
	}
	
	protected override void ApplyTween(float fraction)
	{
		// Color arithmetic works on each channel, alpha included.
		SetValue(mStartValue + (mEndValue - mStartValue) * fraction);
	}
}

public class FNodeActionTweenPropertyToVector2 : FNodeActionTweenPropertyBase
{
	protected Vector2 mStartValue;
	protected Vector2 mEndValue;
	
	public FNodeActionTweenPropertyToVector2(float duration, string propertyName, Vector2 endValue, GoEaseType easeType = GoEaseType.Linear)
		: base(duration, propertyName, easeType)
	{
		mEndValue = endValue;
	}
	
	protected override void BeginTween()
	{
		mStartValue = (Vector2)GetValue();
	}
	
	protected override void ApplyTween(float fraction)
	{
		SetValue(new Vector2(mStartValue.x + (mEndValue.x - mStartValue.x) * fraction, mStartValue.y + (mEndValue.y - mStartValue.y) * fraction));
	}
}
