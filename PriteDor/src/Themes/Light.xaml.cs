/*
 * Resource dictionary whose XAML entries are loaded by InitializeComponent in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Light : ResourceDictionary
    {
        public Light()
        {
            InitializeComponent();
        }
    }
}
