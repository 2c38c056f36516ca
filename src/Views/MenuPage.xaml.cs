/*
 * Builds and swaps the flyout's menu list: a fixed startup menu, a menu parsed from a delimited
 * text payload, and a one-entry Back menu. Each selection goes to the root MainPage, and MainPage
 * calls BackMenu to switch lists.
 */
using DalvaRen.Models;
using System.Collections.Generic;

namespace DalvaRen.Views;

public partial class MenuPage : ContentPage
{
    private List<HomeMenuItem>? menuItems;
    private List<HomeMenuItem>? backMenuItems;
    /// <summary>
    /// Holds the last applied payload, so an identical payload is skipped instead of rebuilding the
    /// list.
    /// </summary>
    private string _oldMenuItems;

    MainPage RootPage => Microsoft.Maui.Controls.Application.Current.MainPage as MainPage;

    public MenuPage()
    {
        InitializeComponent();

        _oldMenuItems = "";

        menuItems = new List<HomeMenuItem>
        {
            new HomeMenuItem {Id = 1, ItemType = MenuItemType.WebViewUrl, MenuText="Log In", Url="/Account/Login", Enabled = true },
            new HomeMenuItem {Id = 2, ItemType = MenuItemType.Zoom, MenuText="Zoom", Url="", Enabled = true },
            new HomeMenuItem {Id = 3, ItemType = MenuItemType.About, MenuText="About", Url="", Enabled = true }
        };
        ListViewMenu.ItemsSource = menuItems;
        ListViewMenu.SelectedItem = null;

        ListViewMenu.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) =>
        {
            // Clearing the selection below raises this event again with null, which this return
            // absorbs; clearing also lets the same entry be picked again.
            if (e.SelectedItem == null)
                return;

            var item = (HomeMenuItem)e.SelectedItem;

            await RootPage.NavigateFromMenu(item);

            ListViewMenu.SelectedItem = null;
        };
    }

    /// <summary>
    /// Records are split on !EOR!, and each record's fields on ';' as type;enabled;text;url. For
    /// example, "A;B;Home;/Home!EOR!x" yields one item with Id 0, while "x" has fewer than four
    /// fields and is skipped.
    /// </summary>
    public void CreateMenu(string NewMenuItems)
    {
        if (!string.IsNullOrWhiteSpace(NewMenuItems) && NewMenuItems != _oldMenuItems)
        {
            string[] lines = NewMenuItems.Split(new[] { "!EOR!" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines != null && lines.Length > 0)
            {
                bool menuCleared = false;

                for (int p = 0; p < lines.Length; p++)
                {
                    string[] vals = lines[p].Split(';');
                    if (vals != null && vals.Length >= 4)
                    {
                        // The old list is replaced only once a usable record appears, so a payload
                        // with none keeps the current items but is still stored in _oldMenuItems.
                        if (menuCleared == false)
                        {
                            menuCleared = true;
                            menuItems = new List<HomeMenuItem>();
                        }

                        menuItems.Add(new HomeMenuItem
                        {
                            Id = p,
                            ItemTypeAsString = vals[0],
                            MenuText = vals[2],
                            Url = vals[3],
                            EnabledAsString = vals[1]
                        });
                    }
                }

                _oldMenuItems = NewMenuItems;

                ListViewMenu.SelectedItem = null;
                ListViewMenu.ItemsSource = menuItems;

                // The Back menu is built once, and only on WinUI; on other platforms
                // BackMenu(true) leaves the list unchanged.
                if (backMenuItems == null && Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.WinUI)
                {
                    backMenuItems = new List<HomeMenuItem>
                    {
                        new HomeMenuItem { Id = lines.Length, ItemType = MenuItemType.BackReserved, MenuText="Back", Url="", Enabled = true }
                    };
                }
            }
        }
    }

    public void BackMenu(bool show)
    {
        ListViewMenu.SelectedItem = null;

        if (show)
        {
            if (backMenuItems != null)
                ListViewMenu.ItemsSource = backMenuItems;
        }
        else if (menuItems != null)
            ListViewMenu.ItemsSource = menuItems;
    }
}
