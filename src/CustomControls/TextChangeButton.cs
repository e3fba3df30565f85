/*
 * A button that switches its caption between two fixed strings, flipping on each click or whenever
 * IsFirstText is set.
 */
using System;
using TomShane.Neoforce.Controls;

namespace BlackAndWhiteBalance.CustomControls
{
    public class TextChangeButton : Button
    {
        private string firstText, secondText;

        public bool IsFirstText
        {
            get { return isFirstText; }
            set 
            {
                isFirstText = value;

                SetupText();
            }
        }
        private bool isFirstText = true;

        /// <summary>
        /// Shows the first text from the start, which matches isFirstText starting as true.
        /// </summary>
        public TextChangeButton(Manager manager, string firstText, string secondText) : base(manager)
        {
            Text = firstText;

            this.firstText = firstText;
            this.secondText = secondText;
        }

        /// <summary>
        /// The flip comes after base.OnClick, so anything that runs inside that call still sees the
        /// caption and IsFirstText from before the click.
        /// </summary>
        protected override void OnClick(TomShane.Neoforce.Controls.EventArgs e)
        {
            base.OnClick(e);

            isFirstText = !isFirstText;

            SetupText();
        }

        private void SetupText()
        {
            if (isFirstText)
            {
                Text = firstText;
            }
            else
            {
                Text = secondText;
            }
        }
    }
}
