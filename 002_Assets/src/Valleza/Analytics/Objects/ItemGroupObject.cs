/*
 * Records a name-to-count group under the key groupName; a null group records an empty dictionary.
 */
namespace Valleza.Analytics.Objects
{
    using System.Collections.Generic;
    using ValviLix.Analytics;

    public class ItemGroupObject
    {
        public Dictionary<string, int> mData;

        public void SetData(string groupName, Dictionary<string, int> itemGroup, IAnalyticsRecord analyticsRecord)
        {
            // mData keeps the caller's dictionary itself, while the record gets a copy, so later
            // changes show in mData but not in the record.
            this.mData = itemGroup;
            analyticsRecord.Add(groupName, itemGroup != null ? new Dictionary<string, int>(itemGroup) : new Dictionary<string, int>());
        }
    }
}
