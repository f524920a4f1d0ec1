/*
 * Holds one analytics record named by the event; subclasses can fill the protected record before
 * Send passes it to AnalyticsService.
 */
namespace Valleza.Analytics.Events
{
    using ValviLix.Analytics;

    public class GenericEvent
    {
        protected IAnalyticsRecord analyticsRecord;

        public GenericEvent(string eventName)
        {
            this.analyticsRecord = new AnalyticsRecord(eventName);
        }

        public virtual void Send()
        {
            AnalyticsService.Send(this.analyticsRecord);
        }
    }
}
