namespace DalvaRen.OACommandLibrary;

public static class OACommandEmail
{
    /// <summary>
    /// Opens the phone's e-mail composer; a blank subject, body or address leaves that field empty.
    /// </summary>
    public static async Task SendEmail(string? subject, string? body, string? address)
    {
        try
        {
            EmailMessage message = new()
            {
                Subject = string.IsNullOrWhiteSpace(subject) ? null : subject,
                Body = string.IsNullOrWhiteSpace(body) ? null : body
            };
            if (!string.IsNullOrWhiteSpace(address))
                message.To.Add(address);
            await Email.Default.ComposeAsync(message);
        }
        catch (Exception) { }
    }
}
