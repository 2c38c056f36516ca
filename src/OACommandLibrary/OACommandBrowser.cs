namespace DalvaRen.OACommandLibrary;

public static class OACommandBrowser
{
    /// <summary>
    /// Opens the address in the phone's default browser; a blank address does nothing.
    /// </summary>
    public static async Task OpenAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return;
        try
        {
            await Browser.Default.OpenAsync(url, BrowserLaunchMode.External);
        }
        catch (Exception) { }
    }
}
