/*
 * Loads a portal page into the browser view, with the given id as its Name query value.
 */
using MILEVAN.ViewModels;
using MILEVAN.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Detailpage : ContentPage
	{
		public Detailpage(string id)
		{
			InitializeComponent();
			// A non-numeric id throws here, and a null id becomes 0.
			int idn = Convert.ToInt32(id);

			browser.Source = "HTTPS://appportal.example/LOGIN1.ASPX?Name=" + idn;
		}
	}
}
