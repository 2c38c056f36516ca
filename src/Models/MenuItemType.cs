/*
 * The kinds of flyout entry; HomeMenuItem matches the portal's type text to these names without
 * regard to case.
 */
namespace DalvaRen.Models;

public enum MenuItemType
{
    WebViewUrl,
    BrowserUrl,
    Logout,
    About,
    Zoom,
    BackReserved
}
