// Stand-in for GoKit's GoTweenConfig: the properties a tween animates (float, Color, Vector2), ease, loops and completion handler.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
    internal List<GoTweenProperty> mProperties = new List<GoTweenProperty>();
    internal GoEaseType mEaseType = GoEaseType.Linear;
    internal int mIterations = 1;
    internal GoLoopType mLoopType = GoLoopType.RestartFromBeginning;
    internal Action<AbstractGoTween> mOnComplete;

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        mProperties.Add(new GoTweenProperty(propertyName, typeof(float), new float[] { endValue }, isRelative));
        return this;
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        mProperties.Add(new GoTweenProperty(propertyName, typeof(Color), new float[] { endValue.r, endValue.g, endValue.b, endValue.a }, isRelative));
        return this;
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        mProperties.Add(new GoTweenProperty(propertyName, typeof(Vector2), new float[] { endValue.x, endValue.y }, isRelative));
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        mEaseType = easeType;
        return this;
    }

    public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
    {
        mIterations = iterations;
        mLoopType = loopType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        mOnComplete = onComplete;
        return this;
    }
}

internal class GoTweenProperty
{
    private string mName;
    private Type mValueType;
    private float[] mEnd;
    private bool mIsRelative;
    private float[] mFrom;
    private float[] mTo;
    private PropertyInfo mProperty;
    private FieldInfo mField;

    public GoTweenProperty(string name, Type valueType, float[] end, bool isRelative)
    {
        mName = name;
        mValueType = valueType;
        mEnd = end;
        mIsRelative = isRelative;
    }

    public GoTweenProperty Bind(object target)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target", "GoKit: tween of " + mName + " without a target");
        }
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            PropertyInfo property = type.GetProperty(mName, flags);
            FieldInfo field = type.GetField(mName, flags);
            Type memberType = property != null ? property.PropertyType : field != null ? field.FieldType : null;
            if (memberType == null)
            {
                continue;
            }
            if (memberType != mValueType || (property != null && (property.GetGetMethod() == null || property.GetSetMethod() == null)))
            {
                throw new ArgumentException("GoKit: " + target.GetType().Name + "." + mName + " is not a public read/write " + mValueType.Name);
            }
            GoTweenProperty bound = new GoTweenProperty(mName, mValueType, mEnd, mIsRelative);
            bound.mProperty = property;
            bound.mField = field;
            return bound;
        }
        throw new ArgumentException("GoKit: " + target.GetType().Name + " has no public property or field " + mName);
    }

    public void Begin(object target)
    {
        mFrom = ToComponents(mProperty != null ? mProperty.GetValue(target) : mField.GetValue(target));
        mTo = new float[mEnd.Length];
        for (int i = 0; i < mEnd.Length; i++)
        {
            mTo[i] = mIsRelative ? mFrom[i] + mEnd[i] : mEnd[i];
        }
    }

    public void Apply(object target, float fraction)
    {
        float[] v = new float[mTo.Length];
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = mFrom[i] + (mTo[i] - mFrom[i]) * fraction;
        }
        object value = FromComponents(v);
        if (mProperty != null)
        {
            mProperty.SetValue(target, value);
        }
        else
        {
            mField.SetValue(target, value);
        }
    }

    private static float[] ToComponents(object value)
    {
        if (value is Color)
        {
            Color c = (Color)value;
            return new float[] { c.r, c.g, c.b, c.a };
        }
        if (value is Vector2)
        {
            Vector2 v = (Vector2)value;
            return new float[] { v.x, v.y };
        }
        return new float[] { (float)value };
    }

    private object FromComponents(float[] v)
    {
        if (mValueType == typeof(Color))
        {
            return new Color(v[0], v[1], v[2], v[3]);
        }
        if (mValueType == typeof(Vector2))
        {
            return new Vector2(v[0], v[1]);
        }
        return v[0];
    }
}
