/*
 * Code-behind for a Xamarin.Forms page laid out in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            // Builds the XAML-defined content; named elements exist only afterward.
            InitializeComponent();
        }
    }
}
