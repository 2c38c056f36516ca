// Stand-in for the phone's web view engine: it loads what the WebView's Source names from the
// portal stand-in, keeps the history, raises Navigating (and stops when the app cancels) and
// Navigated, and runs page scripts in Jint, giving results as the platform's web view does.
using System.Text.RegularExpressions;
using Jint;
using Jint.Native;
using Jint.Native.Json;

namespace Stubs;

public class WebEngine
{
	readonly WebView view;
	readonly Portal portal;
	readonly List<string> history = new();
	int index = -1;
	Engine? page;

	WebEngine(WebView view, Portal portal)
	{
		this.view = view;
		this.portal = portal;
	}

	/// <summary>The address of the page on show, or null before the first page.</summary>
	public string? Url => index >= 0 ? history[index] : null;

	/// <summary>Connects an engine to the view and loads its Source.</summary>
	public static WebEngine Attach(WebView view, Portal portal)
	{
		var engine = new WebEngine(view, portal);
		IWebViewController controller = view;
		controller.EvaluateJavaScriptRequested += engine.Evaluate;
		controller.ReloadRequested += (s, e) => engine.Navigate(engine.Url, WebNavigationEvent.Refresh);
		controller.GoBackRequested += (s, e) => engine.Navigate(engine.index > 0 ? engine.history[engine.index - 1] : null, WebNavigationEvent.Back);
		view.PropertyChanged += (s, e) =>
		{
			if (e.PropertyName == WebView.SourceProperty.PropertyName)
				engine.LoadSource();
		};
		engine.LoadSource();
		return engine;
	}

	/// <summary>
	/// The user follows a link of the page: an href with a scheme goes as written, any other is
	/// resolved against the page's address.
	/// </summary>
	public void FollowLink(string href) =>
		Navigate(Regex.IsMatch(href, "^[A-Za-z][A-Za-z0-9+.-]*:") ? href : new Uri(new Uri(Url ?? Portal.Address), href).AbsoluteUri,
			WebNavigationEvent.NewPage);

	/// <summary>Reads a value of the page as text, as a developer's console would (null before a page).</summary>
	public string? Read(string expression) => page?.Evaluate(expression).ToString();

	void LoadSource()
	{
		if (view.Source is UrlWebViewSource source)
			Navigate(source.Url, WebNavigationEvent.NewPage);
	}

	void Navigate(string? url, WebNavigationEvent navigationEvent)
	{
		if (url == null)
			return;
		var source = new UrlWebViewSource { Url = url };
		var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
		((IWebViewController)view).SendNavigating(navigating);
		if (navigating.Cancel)
			return;

		// Only the portal serves pages here; any other address loads as a blank page.
		var (final, script) = Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) && uri.GetLeftPart(UriPartial.Authority) == Portal.Address ? portal.Get(url) : (url, "");
		page = new Engine();
		page.SetValue("portal", portal);
		page.Execute(script);

		if (navigationEvent == WebNavigationEvent.Back)
			index--;
		else if (navigationEvent == WebNavigationEvent.NewPage || index < 0)
		{
			history.RemoveRange(index + 1, history.Count - index - 1);
			history.Add(final);
			index++;
		}
		history[index] = final;
		((IWebViewController)view).CanGoBack = index > 0;
		((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, final, WebNavigationResult.Success));
	}

	/// <summary>
	/// Runs a script in the page. Android's web view gives the result JSON-encoded; the others give
	/// plain text (MAUI wraps the script in JSON.stringify there). A failing script gives "null".
	/// </summary>
	Task<string> Evaluate(string script)
	{
		string result = "null";
		try
		{
			if (page != null)
			{
				JsValue value = page.Evaluate(script);
				if (DeviceInfo.Platform == DevicePlatform.Android)
					value = new JsonSerializer(page).Serialize(value);
				if (!value.IsUndefined() && !value.IsNull())
					result = value.ToString();
			}
		}
		catch (Exception) { }
		return Task.FromResult(result);
	}
}
