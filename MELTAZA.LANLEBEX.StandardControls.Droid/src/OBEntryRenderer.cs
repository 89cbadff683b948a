/*
 * Styles the native entry with a white background, grey-brown text and select-all on focus. For an
 * OBEntry it also sets the keyboard action key from KeyboardActionType, and pressing that key runs
 * Control_EditorAction, which raises Completed on the element.
 */
using Android.Graphics;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
	public class OBEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
	{
		public OBEntryRenderer(Android.Content.Context context) : base(context) {}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (Control != null && e.NewElement != null)
			{
				Control.SetBackgroundColor(global::Android.Graphics.Color.White);
				Control.SetTextColor(OBCorporateStandards.OboGreyBrown.ToAndroid());
				Control.SetSelectAllOnFocus(true);
                
                var element = e.NewElement as OBEntry;
				// A plain Entry keeps the styling above but gets no action key setup and no editor
				// handler.
				if (element == null)
					return;

				switch (element.KeyboardActionType)
				{
					case OBEntry.ActionType.Next:
						Control.ImeOptions = ImeAction.Next;
						Control.SetImeActionLabel("Next", ImeAction.Next);
						break;

					case OBEntry.ActionType.Done:
						Control.ImeOptions = ImeAction.Done;
						Control.SetImeActionLabel("Done", ImeAction.Done);
						break;

					// Clear, Completed and Custom leave the keyboard's own action key unchanged.
					case OBEntry.ActionType.Clear:
						break;

					case OBEntry.ActionType.Completed:
						break;

					case OBEntry.ActionType.Custom:
						break;

					default: // default is Done
						Control.ImeOptions = ImeAction.Done;
						Control.SetImeActionLabel("Done", ImeAction.Done);
						break;
				}

				// Removed first, so a renderer reused for a new element handles each action once.
				Control.EditorAction -= Control_EditorAction;
				Control.EditorAction += Control_EditorAction;
			}
		}

		void Control_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			var element = Element as OBEntry;
			if (element == null)
				return;

			// Next leaves focus where it is, so the keyboard can move on to the following field;
			// any other type drops focus first. Completed is raised in every case.
			if (element.KeyboardActionType != OBEntry.ActionType.Next)
				element.Unfocus();

			element.InvokeCompleted();
		}
	}
}
