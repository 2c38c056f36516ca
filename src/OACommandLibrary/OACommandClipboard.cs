namespace DalvaRen.OACommandLibrary;

public static class OACommandClipboard
{
    /// <summary>
    /// Puts the text on the phone's clipboard; blank text copies nothing.
    /// </summary>
    public static async Task CopyToClipboard(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;
        try
        {
            await Clipboard.Default.SetTextAsync(text);
        }
        catch (Exception) { }
    }
}
