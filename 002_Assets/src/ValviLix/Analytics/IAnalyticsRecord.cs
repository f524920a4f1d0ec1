/*
 * The record the analytics objects write to: a name, its fields and Add.
 */
namespace ValviLix.Analytics
{
    using System.Collections.Generic;

    public interface IAnalyticsRecord
    {
        string RecordName { get; }

        Dictionary<string, object> Data { get; }

        void Add(string key, object value);
    }
}
