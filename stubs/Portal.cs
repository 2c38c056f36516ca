// Stand-in for the portal server at https://appx.portal.example: one session (the phone's cookies),
// a few accounts, the login form (as /Account/Login?user=U&password=P), logout, the redirect to the
// login page, and the pages, each a script defining the functions that the app calls.
using System.Text.Json;
using System.Web;

namespace Stubs;

public class Portal
{
	public const string Address = "https://appx.portal.example";

	public record Account(string User, string Password, string Id, bool Admin, bool ShutoffPending);

	public static readonly Account[] Accounts =
	{
		new("admin", "admin-pass", "1001", true, false),
		new("pending", "pending-pass", "1002", false, true),
		new("user", "user-pass", "1003", false, false)
	};

	int sessions;

	/// <summary>The logged-in account of the session, or null.</summary>
	public Account? User { get; private set; }
	public string SessionId { get; private set; } = "";
	public double Zoom { get; set; } = 1.0;
	public int AppType { get; set; }

	/// <summary>Serves a request: the address after redirects and that page's script.</summary>
	public (string Url, string Script) Get(string url)
	{
		var uri = new Uri(url);
		string path = uri.AbsolutePath.TrimEnd('/');
		bool loginPage = path.Equals("/Account/Login", StringComparison.OrdinalIgnoreCase);

		if (loginPage && !string.IsNullOrEmpty(uri.Query))
		{
			var form = HttpUtility.ParseQueryString(uri.Query);
			Account? account = Accounts.FirstOrDefault(a => a.User == form["user"] && a.Password == form["password"]);
			if (account == null)
				return Page("/Account/Login", "Log In");
			User = account;
			SessionId = $"S{account.Id}-{++sessions}";
			return Get(Address + "/Home");
		}
		if (path.Equals("/Account/Logout", StringComparison.OrdinalIgnoreCase))
		{
			User = null;
			SessionId = "";
			return Get(Address + "/Account/Login");
		}
		if (loginPage)
			return Page("/Account/Login", "Log In");
		if (User == null)
			return Get(Address + "/Account/Login");
		return Page(uri.PathAndQuery, path.Length == 0 ? "Home" : path.Substring(path.LastIndexOf('/') + 1));
	}

	/// <summary>The session's menu: records "type;enabled;text;url" joined by "!EOR!".</summary>
	public string Menu()
	{
		var records = User == null
			? new List<string> { "WebViewUrl;1;Log In;/Account/Login" }
			: new List<string>
			{
				"WebViewUrl;1;Home;/Home",
				"WebViewUrl;1;Calendar;/CalView/Month",
				"BrowserUrl;1;Help;https://help.portal.example/",
				$"WebViewUrl;{(User.Admin ? 1 : 0)};Admin;/Admin"
			};
		records.Add("Zoom;1;Zoom;");
		records.Add("About;1;About;");
		if (User != null)
			records.Add("Logout;1;Log Out;/Account/Logout");
		return string.Join("!EOR!", records);
	}

	(string, string) Page(string pathAndQuery, string title)
	{
		static string Js(object value) => JsonSerializer.Serialize(value);
		static string Flag(bool value) => value ? "\"1\"" : "\"0\"";
		string script = $$"""
			var title = {{Js(title)}};
			var zoom = {{Js(Zoom)}};
			var loading = false;
			function oaModalLoadingPrompt() { loading = true; }
			function oaModalLoadingPromptHide() { loading = false; }
			function SetZoom(z) { zoom = z; portal.Zoom = z; }
			function SetAppType(n) { portal.AppType = n; }
			function IsLoggedIn() { return {{Flag(User != null)}}; }
			function IsAdmin() { return {{Flag(User?.Admin == true)}}; }
			function IsShutoffPending() { return {{Flag(User?.ShutoffPending == true)}}; }
			function AppID1() { return {{Js(User?.Id ?? "")}}; }
			function AppID2() { return {{Js(SessionId)}}; }
			function AppxMenu() { return {{Js(Menu())}}; }
			""";
		return (Address + pathAndQuery, script);
	}
}
