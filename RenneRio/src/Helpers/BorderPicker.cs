/*
 * A Picker subclass that declares no members of its own.
 */
using Xamarin.Forms;

namespace RenneRio.Helpers
{
    public class BorderPicker : Picker
    {
    }
}
