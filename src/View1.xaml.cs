/*
 * An empty content view; its layout comes entirely from its XAML, loaded by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View1 : ContentView
    {
        public View1()
        {
            InitializeComponent();
        }
    }
}
