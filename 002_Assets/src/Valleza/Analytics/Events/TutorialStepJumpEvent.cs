namespace Valleza.Analytics.Events
{
    using Valleza.Analytics.Objects;
    using UnityEngine;

    /// <summary>The Tutorial step jump event.</summary>
    public class TutorialStepJumpEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>Initializes a new instance of the <see cref="TutorialStepJumpEvent" /> class.</summary>
        public TutorialStepJumpEvent()
            : base("tutorial_step_jump")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="buttonName">Name of the button.</param>
        public void SetData(string buttonName)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            // The button name is stored under the plain key name, not button_name.
            this.analyticsRecord.Add("name", buttonName);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
        }
    }
}
