namespace DalvaRen.OACommandLibrary;

public static class OACommandSms
{
    /// <summary>
    /// Opens the phone's SMS composer; a blank message or number leaves that field empty.
    /// </summary>
    public static async Task SendSms(string? msg, string? tel)
    {
        try
        {
            SmsMessage message = new() { Body = string.IsNullOrWhiteSpace(msg) ? null : msg };
            if (!string.IsNullOrWhiteSpace(tel))
                message.Recipients.Add(tel);
            await Sms.Default.ComposeAsync(message);
        }
        catch (Exception) { }
    }
}
