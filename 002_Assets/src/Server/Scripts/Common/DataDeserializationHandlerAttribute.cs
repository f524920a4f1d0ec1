using System;

// marks a static method that builds a data manager from the text of its data file
[AttributeUsage(AttributeTargets.Method)]
public class DataDeserializationHandlerAttribute : Attribute
{
}
