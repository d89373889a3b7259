/*
 * Extends Button with a string Tag that is backed by a bindable property, so the tag can be bound
 * or set from markup.
 */
using Xamarin.Forms;

namespace RenneRio.Helpers
{
	public class ButtonWithTag : Button
	{
		public string Tag
		{
			get { return (string)GetValue(TagProperty); }
			set { SetValue(TagProperty, value.ToString()); }
		}

		/// <summary>
		/// The property defaults to null and binds TwoWay unless a binding says otherwise.
		/// </summary>
		public static readonly BindableProperty TagProperty =
			BindableProperty.Create("Tag", typeof(string), typeof(ButtonWithTag), null, BindingMode.TwoWay, null, null, null, null);
	}
}
