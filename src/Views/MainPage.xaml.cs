/*
 * Root flyout page whose detail is a navigation stack with a BrowserPage at its root, and which
 * carries out menu choices and URL requests against that browser. NavigateFromMenu pops any pushed
 * pages before it acts on the item type, while NavigateToUrl acts on whatever page is current. A
 * listener on the stack tells the flyout's MenuPage to switch between its normal and Back menus.
 */
using DalvaRen.Models;
using DalvaRen.OACommandLibrary;

namespace DalvaRen.Views;

public partial class MainPage : FlyoutPage
{
    public MainPage()
    {
        InitializeComponent();

        // A page pushed over the browser swaps the flyout to the Back menu (WinUI only builds one);
        // the portal menu returns once the browser is current again.
        var navigation = (NavigationPage)Detail;
        navigation.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
                ((MenuPage)Flyout).BackMenu(navigation.CurrentPage != navigation.RootPage);
        };
    }

    /// <summary>
    /// Disabled items do nothing at all; for enabled ones the flyout closes before the action runs.
    /// </summary>
    public async Task NavigateFromMenu(HomeMenuItem item)
    {
        if (item.Enabled)
        {
            IsPresented = false;

            if (item.ItemType == MenuItemType.BackReserved)
                await ((NavigationPage)Detail).PopAsync();
            else
            {
                // Every type except Back acts on the BrowserPage, so any page pushed over it is
                // popped first.
                await ((NavigationPage)Detail).PopToRootAsync();
                BrowserPage page = (BrowserPage)((NavigationPage)Detail).CurrentPage;
                switch (item.ItemType)
                {
                    case MenuItemType.WebViewUrl:
                        if (item.Url != null)
                            await page.GoToUrl(item.Url);
                        break;
                    case MenuItemType.Logout:
                        if (item.Url != null)
                            await page.Logout(item.Url);
                        break;
                    case MenuItemType.BrowserUrl:
                        // Only absolute, well-formed URLs are passed to the external browser;
                        // relative, malformed or null ones do nothing.
                        if (Uri.IsWellFormedUriString(item.Url, UriKind.Absolute))
                            await OACommandBrowser.OpenAsync(item.Url);
                        break;
                    case MenuItemType.About:
                        await page.ShowAbout();
                        break;
                    case MenuItemType.Zoom:
                        page.ShowZoom(true);
                        break;
                }
            }

            // On Android the returned task completes only after a further 100 ms pause following
            // the action.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
                await Task.Delay(100);
        }
    }

    public async Task NavigateToUrl(string url)
    {
        if (!string.IsNullOrWhiteSpace(url))
        {
            IsPresented = false;

            // Nothing is popped here, so if a pushed page is current the cast to BrowserPage
            // throws.
            BrowserPage page = (BrowserPage)((NavigationPage)Detail).CurrentPage;
            await page.GoToUrl(url);

            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
                await Task.Delay(100);
        }
    }
}
