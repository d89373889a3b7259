/*
 * An Entry subclass that adds an untyped BorderColor property, which is not bindable.
 */
using Xamarin.Forms;

namespace RenneRio.Helpers
{
	public class CustomEntry : Entry
	{
		public CustomEntry() { }

		public object BorderColor { get; set; }
	}
}
