/*
 * Displays item details by binding the page to a new ItemDetailViewModel once its XAML has loaded.
 */
using MILEVAN.ViewModels;
using Xamarin.Forms;

namespace MILEVAN.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage()
        {
            InitializeComponent();

            BindingContext = new ItemDetailViewModel();
        }
    }
}
