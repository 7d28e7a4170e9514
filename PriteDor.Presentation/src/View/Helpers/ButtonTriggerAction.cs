/*
 * Trigger action that, when fired on a Button, sets white text and applies the configured
 * background colour; for any other element it does nothing.
 */
using Xamarin.Forms;

namespace PriteDor.Presentation.View.Helpers
{
	class ButtonTriggerAction : TriggerAction<VisualElement>
	{
		public Color BackgroundColor { get; set; }
		protected override void Invoke(VisualElement sender)
		{
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            button.TextColor = Color.White;

            if (BackgroundColor != null)
            {
                button.BackgroundColor = BackgroundColor;
            }
        }
	}
}
