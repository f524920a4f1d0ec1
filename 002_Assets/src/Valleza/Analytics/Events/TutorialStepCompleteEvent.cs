namespace Valleza.Analytics.Events
{
    using Valleza.Analytics.Objects;
    using UnityEngine;

    /// <summary>The Tutorial step complete event.</summary>
    public class TutorialStepCompleteEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>Initializes a new instance of the <see cref="TutorialStepCompleteEvent" /> class.</summary>
        public TutorialStepCompleteEvent()
            : base("tutorial_step_complete")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="tutorialName">Name of the tutorial.</param>
        /// <param name="stepName">The step name.</param>
        /// <param name="orderNumber">The order number.</param>
        /// <param name="isComplete">If set to <c>true</c> is complete.</param>
        /// <param name="isFirstAttempt">If set to <c>true</c> is first attempt.</param>
        public void SetData(string tutorialName, string stepName, int orderNumber, bool isComplete, bool isFirstAttempt)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            // Tutorial and step names are recorded exactly as passed in.
            this.analyticsRecord.Add("tutorial_name", tutorialName);
            this.analyticsRecord.Add("step_name", stepName);
            this.analyticsRecord.Add("order_number", orderNumber);
            // Flags are sent as 1 or 0, matching the boolean fields of the other events.
            this.analyticsRecord.Add("is_complete", isComplete ? 1 : 0);
            this.analyticsRecord.Add("is_first_attempt", isFirstAttempt ? 1 : 0);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
        }
    }
}
