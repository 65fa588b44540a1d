using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Blinkable controller input
    /// </summary>
    public class BlinkableControllerInput : BlinkableItem
    {
        /// <summary>
        /// Controller left or right side
        /// </summary>
        public Side side { get; private set; }

        /// <summary>
        /// Controller current button
        /// </summary>
        public ButtonID currentButton { get; private set; }

        /// <inheritdoc />
        public override void ReplayUpdate()
        {
            base.ReplayUpdate();
            // Blinking ends when the configured button is pressed on either hand; the side field
            // plays no part here.
            if (blinkData.isBlinking && NotifyManager.isActiveUserAssigned)
            {   
                if(NotifyManager.instance.activeUser.GetDevice(Side.right).input.IsButtonDown(currentButton) ||
                   NotifyManager.instance.activeUser.GetDevice(Side.left).input.IsButtonDown(currentButton)
                  )
                    StopBlinking();
            }
        }

        /// <summary>
        /// Configure the next blinking button. Select the molding of the blink and can auto start the blinking or keep it frozen.
        /// </summary>
        /// <param name="side">Controller side (right or left).</param>
        /// <param name="button">The final button to end the blink.</param>
        /// <param name="autoBlink">If set to <c>true</c> automatically blinking the highlight on controller.</param>
        public void ConfigureBlinkingButton(Side side, ButtonID button, bool autoBlink = true)
        {
            // Every configured button blink uses yellow, overriding any colour set before.
            this.blinkData.blinkColor = XR.Highlight.Color.Yellow;
            this.side = side;
            this.currentButton = button;

            if (autoBlink)
                DoBlink();
        }
    }
}
