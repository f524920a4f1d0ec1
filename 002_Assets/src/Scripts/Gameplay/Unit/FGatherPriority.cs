/*
 * Pairs an abstract item type ID with a priority weight, read from an XML element's Name and Value
 * attributes, and copies itself field by field.
 */
using System.Xml;
using UnityEngine;

public class FGatherPriority
{
    public int TypeID;
    public float Priority;

    public FGatherPriority()
    {
        TypeID = -1;
        Priority = 1;
    }

    public FGatherPriority(int typeID, int priority)
    {
        TypeID = typeID;
        Priority = priority;
    }

    public static FGatherPriority ParseTypePriorityNode(XmlElement root)
    {
        if (root == null)
        {
            return null;
        }

        FGatherPriority tp = new FGatherPriority();

        // Returns null when Name is invalid or resolves to no type ID, so callers can drop the
        // entry.
        string typeName = root.GetAttrib("Name");
        if (!FUtil.Valid(typeName))
        {
            return null;
        }
        tp.TypeID = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
        if (tp.TypeID < 0)
        {
            return null;
        }

        // Value defaults to 1, matching the parameterless constructor.
        tp.Priority = root.GetAttrib("Value", 1f);

        return tp;
    }

    public FGatherPriority DeepCopy()
    {
        FGatherPriority copy = new FGatherPriority();

        copy.TypeID = TypeID;
        copy.Priority = Priority;

        return copy;
    }
}
