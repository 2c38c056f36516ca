/*
 * Code-behind for a page whose buttons open the platform's settings screen for the app and push a
 * terms page onto navigation.
 */
using DalvaRen.ViewModels;
using Microsoft.Maui.Graphics;

namespace DalvaRen.Views
{
    public partial class AboutPage : ContentPage
    {
        MainPage RootPage => Application.Current?.MainPage as MainPage;

        public AboutPage()
        {
            InitializeComponent();
        }

        void SettingsBtn_Clicked(object sender, EventArgs e)
        {
            // Any exception from opening settings is discarded, so the tap does nothing.
            try { AppInfo.ShowSettingsUI(); } catch {}
        }

        async void TermsBtn_Clicked(object sender, EventArgs e)
        {
            try { await Navigation.PushAsync(new TermsPage()); } catch {}
        }
    }
}
