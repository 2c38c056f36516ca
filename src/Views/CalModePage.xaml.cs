/*
 * Shows a list of menu items bound to its view model; picking one pops this page and loads that
 * item's URL in the root page's browser.
 */
using DalvaRen.Models;
using DalvaRen.ViewModels;

namespace DalvaRen.Views;

public partial class CalModePage : ContentPage
{
    CalModeViewModel viewModel;

    public CalModePage()
    {
        InitializeComponent();

        BindingContext = viewModel = new CalModeViewModel();
    }

    async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
    {
        if (args.SelectedItem is not CalModeMenuItem item)
            return;
        MainPage? RootPage = Microsoft.Maui.Controls.Application.Current.MainPage as MainPage;
        // The pop runs first because NavigateToUrl casts the detail stack's current page to
        // BrowserPage.
        await Navigation.PopAsync();
        await RootPage.NavigateToUrl(item.Url);
    }
}
