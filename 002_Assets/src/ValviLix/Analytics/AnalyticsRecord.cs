/*
 * A named set of analytics fields that the SetData methods of the analytics objects fill through
 * Add.
 */
namespace ValviLix.Analytics
{
    using System.Collections.Generic;

    public class AnalyticsRecord : IAnalyticsRecord
    {
        private string mRecordName;

        private Dictionary<string, object> mData = new Dictionary<string, object>();

        public AnalyticsRecord(string recordName)
        {
            this.mRecordName = recordName;
        }

        public string RecordName
        {
            get
            {
                return this.mRecordName;
            }
        }

        public Dictionary<string, object> Data
        {
            get
            {
                return this.mData;
            }
        }

        /// <summary>
        /// Assigns by index, so adding the same key twice keeps the last value instead of throwing
        /// as Dictionary.Add would.
        /// </summary>
        public void Add(string key, object value)
        {
            this.mData[key] = value;
        }
    }
}
