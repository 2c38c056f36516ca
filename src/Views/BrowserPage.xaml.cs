/*
 * Hosts a web view that is kept on the site at baseurl. Navigations that leave the site are
 * cancelled: URLs under basecmdurl are parsed into commands, which run as page script or as SMS,
 * email and clipboard actions, and all other URLs open in the device browser. After each in-site
 * page loads, the page's own script functions supply the login state and the menu text, and these
 * drive the flyout menu, the shutoff bar and a calendar toolbar item. The current URL and the zoom
 * level are saved in Preferences, so the next launch resumes where the user left off.
 */
using DalvaRen.Controls;
using DalvaRen.OACommandLibrary;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace DalvaRen.Views;

public partial class BrowserPage : ContentPage
{
	/// <summary>
	/// Null when the main page is not a MainPage; the menu update after navigation then does
	/// nothing.
	/// </summary>
	private MainPage RootPage => Application.Current?.MainPage as MainPage;

	private const string baseurl = "https://appx.portal.example";
	private const string basecmdurl = "https://appcmd.portal.example";
	private const double zoomDefault = 0.9;

	/// <summary>
	/// Last in-site URL that finished loading; the zoom buttons check it to decide whether to
	/// refresh.
	/// </summary>
	private string CurrentUrl;
	/// <summary>
	/// Stays true until the first in-site load finishes, so the saved zoom is applied while the web
	/// view is still hidden.
	/// </summary>
	private bool _doInitZoom;
	private double _zoom;
    private ToolbarItem calitem = null;

    public bool IsLoggedIn;
	public bool IsAdmin;
    public bool IsShutoffPending;
    public string AccountIDN;
	public string SessionIDN;

	public BrowserPage()
	{
		InitializeComponent();

		string home = Preferences.Get("CurrentUrl", "");
		if(!IsUnder(home, baseurl, false)) { home = baseurl; }

		_doInitZoom = true;
		_zoom = zoomDefault;
		Oaweb.IsVisible = false;

		UrlWebViewSource src = new();
		src.Url = home;
		Oaweb.Source = src;
	}

	/// <summary>
	/// Whether url is on the site that root names: the host must end where root ends, so
	/// "https://appx.portal.example.other.example/" is another site.
	/// </summary>
	private static bool IsUnder(string url, string root, bool ignoreCase = true)
	{
		// A url exactly equal to root passes through the length test before url[root.Length] could
		// be read out of range.
		return url.StartsWith(root, ignoreCase, System.Globalization.CultureInfo.CurrentCulture)
			&& (url.Length == root.Length || "/?#".Contains(url[root.Length]));
	}

	protected override bool OnBackButtonPressed()
	{
		// Returning true keeps the page open, so the hardware back button always steps back
		// through the web history.
		GoBack();
		return true;
	}

	private async void Oaweb_Navigating(object sender, WebNavigatingEventArgs e)
	{
		bool isurl = Uri.IsWellFormedUriString(e.Url, UriKind.Absolute);
		if ((isurl || e.Url.StartsWith("glip://")) && !IsUnder(e.Url, baseurl))
		{
			e.Cancel = true;
			if (!IsUnder(e.Url, basecmdurl))
			{
				//open url in default device browser
				await OACommandBrowser.OpenAsync(e.Url);
				// No page load will follow the cancel, so the modal shown before navigating is
				// hidden here.
				await Oaweb.HideModalMessage();
			}
			else
			{
				List<OACommand>? cmds = OACommandParser.ParseCmds(e.Url);
				if (cmds != null)
				{
					foreach (OACommand cmd in cmds)
					{
						if (cmd.IsJS)
						{
							if (!string.IsNullOrWhiteSpace(cmd.Command)) { await Oaweb.EvalJSAsync(cmd.Command); }
						}
						else
						{
							// ToLower makes the names match without regard to case; unknown names
							// are ignored.
							switch (cmd.Command.ToLower())
							{
								case "sms":
									(string msg, bool hasmsg) = cmd.ParamValue("msg");
									// For each parameter, an absent one passes through unchanged
									// and a blank one becomes null. Any other value is run as
									// script in the page and its string result is used, so
									// parameters are expressions rather than literal text.
									string? sms_msg = hasmsg ? (string.IsNullOrWhiteSpace(msg) ? null : await Oaweb.EvalJSAsyncString(msg, true)) : msg;

									(string tel, bool hastel) = cmd.ParamValue("tel");
									string? sms_tel = hastel ? (string.IsNullOrWhiteSpace(tel) ? null : await Oaweb.EvalJSAsyncString(tel, true)) : tel;

									await OACommandSms.SendSms(sms_msg, sms_tel);
									break;
								case "email":
									(string address, bool hasaddress) = cmd.ParamValue("address");
									string? email_address = hasaddress ? (string.IsNullOrWhiteSpace(address) ? null : await Oaweb.EvalJSAsyncString(address, true)) : address;

									(string subject, bool hassubject) = cmd.ParamValue("subject");
									string? email_subject = hassubject ? (string.IsNullOrWhiteSpace(subject) ? null : await Oaweb.EvalJSAsyncString(subject, true)) : subject;

									(string body, bool hasbody) = cmd.ParamValue("body");
									string? email_body = hasbody ? (string.IsNullOrWhiteSpace(body) ? null : await Oaweb.EvalJSAsyncString(body, true)) : body;

									await OACommandEmail.SendEmail(email_subject, email_body, email_address);
									break;
								case "copytoclipboard":
									(string text, bool hastext) = cmd.ParamValue("text");
									string? clip_text = hastext ? (string.IsNullOrWhiteSpace(text) ? null : await Oaweb.EvalJSAsyncString(text, true)) : text;

									await OACommandClipboard.CopyToClipboard(clip_text);
									break;
							}
						}
					}
				}
			}
		}
		else
		{
			// An in-site or malformed navigation is cancelled when there is no Internet access.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				e.Cancel = true;
				await DisplayAlert("No Internet"
					, "You are currently not connected to the Internet. Please try again later."
					, "OK");
				await Oaweb.HideModalMessage();
			}
			else
			{
				if (isurl)
				{
					// The zoom bar stays open only when the same URL reloads.
					ZoomToolBar.IsVisible = ZoomToolBar.IsVisible && CurrentUrl == e.Url;
					// Saved so that the constructor resumes from here.
					Preferences.Set("CurrentUrl", e.Url);
				}
				else
				{
					e.Cancel = true;
					await DisplayAlert("Invalid Url", e.Url, "OK");
					await Oaweb.HideModalMessage();
				}
			}
		}
	}
	private async void Oaweb_Navigated(object sender, WebNavigatedEventArgs e)
	{
		// Pages outside the site are ignored here; in-site work needs both Internet access and a
		// well-formed URL.
		if (!Uri.IsWellFormedUriString(e.Url, UriKind.Absolute) || IsUnder(e.Url, baseurl))
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet && Uri.IsWellFormedUriString(e.Url, UriKind.Absolute))
			{
				CurrentUrl = e.Url;

				if(_doInitZoom)
				{
					_doInitZoom = false;
					// The page is shown only after the stored zoom has been applied and its
					// adjusted value kept.
					_zoom = Preferences.Get("Zoom", zoomDefault);
					_zoom = await Oaweb.SetZoom(_zoom);
					Oaweb.IsVisible = true;
				}

				// On the login page the session fields are cleared, and the page is told the
				// platform through SetAppType; platforms other than Android, iOS and WinUI send
				// nothing.
				if (Oaweb.IsUrlLogin(e.Url))
				{
					IsLoggedIn = false;
					IsAdmin = false;
					IsShutoffPending = false;
					AccountIDN = "";
					SessionIDN = "";

					if (DeviceInfo.Platform == DevicePlatform.Android) { await Oaweb.EvalJSAsync("SetAppType(1)"); }
					else if (DeviceInfo.Platform == DevicePlatform.iOS) { await Oaweb.EvalJSAsync("SetAppType(2)"); }
					else if (DeviceInfo.Platform == DevicePlatform.WinUI) { await Oaweb.EvalJSAsync("SetAppType(3)"); }
				}
				else
				{
					IsLoggedIn = await Oaweb.EvalJSAsyncBool("IsLoggedIn()");
					if (IsLoggedIn)
					{
						IsAdmin = await Oaweb.EvalJSAsyncBool("IsAdmin()");
						IsShutoffPending = await Oaweb.EvalJSAsyncBool("IsShutoffPending()");
						AccountIDN = await Oaweb.EvalJSAsyncString("AppID1()", true);
						SessionIDN = await Oaweb.EvalJSAsyncString("AppID2()", true);
					}
					else
					{
						// Cleared so that values from an earlier session do not remain after a
						// logout.
						IsAdmin = false;
                        IsShutoffPending = false;
                        AccountIDN = "";
						SessionIDN = "";
					}
				}

				// The menu is rebuilt from the page's script on every in-site load.
				var t = await Oaweb.EvalJSAsyncString("AppxMenu()", true);
				((MenuPage?)RootPage?.Flyout)?.CreateMenu(t);

				ShowShutoff(IsShutoffPending);
				// The calendar item appears only for a logged-in user on a calendar view.
				ShowCalToolbarItem(IsLoggedIn && Oaweb.IsUrlCalView(e.Url));
            }
		}
	}

    private async void ZoomOutBtn_Clicked(object sender, EventArgs e)
    {
		// ZoomOut returns the new level, which is stored and persisted for the next launch.
		_zoom = await Oaweb.ZoomOut(_zoom);
		Preferences.Set("Zoom", _zoom);

		if (Oaweb.IsUrlCalView(CurrentUrl)) { await Oaweb.Refresh(); }
    }

    private async void ZoomInBtn_Clicked(object sender, EventArgs e)
    {
		_zoom = await Oaweb.ZoomIn(_zoom);
		Preferences.Set("Zoom", _zoom);

        if (Oaweb.IsUrlCalView(CurrentUrl)) { await Oaweb.Refresh(); }
    }

    private void ZoomCloseBtn_Clicked(object sender, EventArgs e)
    {
		ShowZoom(false);
    }

    private async void ShutoffBtn_Clicked(object? sender, EventArgs e)
    {
        await GoToUrl("/MyAccount/ShutoffWarning");
    }

    private async void RefreshBtn_Clicked(object sender, EventArgs e)
	{
		await Oaweb.Refresh();
    }

    private async void BackBtn_Clicked(object sender, EventArgs e)
	{
		await GoBack();
    }

	/// <summary>
	/// Hides the zoom bar and shows the modal before stepping back. Errors are swallowed, and the
	/// method always returns 0.
	/// </summary>
	private async Task<int> GoBack()
	{
		try
		{
			if (Oaweb.CanGoBack)
			{
				ShowZoom(false);
				await Oaweb.ShowModalMessage();
				Oaweb.GoBack();
			}
		}
		catch { }
		return 0;
	}

	/// <summary>
	/// The item is navigated only after the user confirms. Url is appended to baseurl, so it should
	/// be a path that starts with "/".
	/// </summary>
	public async Task Logout(string Url)
	{
		try
		{
			if (await DisplayAlert(
				"Log Out",
				"Log out now?",
				"Yes", "No") == true)
			{
				ShowZoom(false);
				await Oaweb.ShowModalMessage();
				Oaweb.Source = baseurl + Url;
			}
		}
		catch { }
    }

	/// <summary>
	/// The zoom bar is hidden and the modal shown before Source changes; the navigation handlers
	/// hide the modal again if the load is cancelled.
	/// </summary>
	public async Task GoToUrl(string Url)
	{
		try
		{
			ShowZoom(false);
			await Oaweb.ShowModalMessage();
			Oaweb.Source = baseurl + Url;
		}
		catch { }
	}

	public async Task ShowAbout()
	{
		try
		{
			await Navigation.PushAsync(new AboutPage());
		}
		catch { }
    }

	public void ShowZoom(bool show)
	{
		try
		{
			ZoomToolBar.IsVisible = show;
        }
		catch { }
    }

	public void ShowShutoff(bool show)
	{
		try
		{
			ShutoffToolBar.IsVisible = show;
        }
		catch { }
    }

    /// <summary>
    /// A null calitem means no item is in the toolbar, so repeated calls with true add only one
    /// item, at position 0.
    /// </summary>
    private void ShowCalToolbarItem(bool show)
    {
		if(show)
		{
			if(calitem == null)
			{
                calitem = new ToolbarItem { Text = "view" };
                calitem.Clicked += async (sender, e) => { await SelectCalMode(); };
                ToolbarItems.Insert(0, calitem);
            }
        }
		else
		{
            if (calitem != null)
            {
                ToolbarItems.Remove(calitem);
                calitem = null;
            }
        }
    }

    public async Task SelectCalMode()
    {
        try
        {
			await Navigation.PushAsync(new CalModePage());
        }
        catch { }
    }
}
