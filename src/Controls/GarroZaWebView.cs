/*
 * Extends the MAUI WebView with helpers that drive the loaded page through JavaScript: showing and
 * hiding a loading prompt, setting a clamped zoom level, and running any script with its result
 * mapped to a string or a boolean. Every script call swallows its exceptions, so callers get a
 * fallback value (an empty string, false, or the computed zoom) instead of an error. The zoom
 * methods take the caller's current zoom and return the new one, so the caller keeps the zoom
 * state between calls. It also tests URLs against the portal's login and calendar-view paths.
 */
using System.Globalization;
using System.Web;
using Microsoft.Maui.Controls;

namespace DalvaRen.Controls;

public class GarroZaWebView : WebView
{
    // variables
    private const string _baseurl = "https://appx.portal.example";
    private const string _jsHideModalMethod = "oaModalLoadingPromptHide()";
    private const string _jsShowModalMethod = "oaModalLoadingPrompt()";

    /// <summary>
    /// Zoom is kept in this range; ZoomIn and ZoomOut clamp to it, while SetZoom falls back to 0.8
    /// for values outside it.
    /// </summary>
    private const double _zoomMin = 0.6;
    private const double _zoomMax = 1.3;

    public async Task Refresh()
    {
        try
        {
            // The loading prompt is shown before the reload starts; the reload goes ahead even if
            // the prompt's script fails.
            await ShowModalMessage();
            Reload();
        }
        catch (Exception) { }
    }
    
    public bool IsUrlLogin(string url)
    {
        // The prefix test ignores case, so a login URL written in a different case still matches.
        return url.StartsWith($"{_baseurl}/Account/Login", StringComparison.OrdinalIgnoreCase);
    }

    public bool IsUrlCalView(string url)
    {
        if (url == null)
            return false;

        return url.StartsWith($"{_baseurl}/CalView/", StringComparison.OrdinalIgnoreCase);
    }

    public async Task HideModalMessage()
    {
        try
        {
            await EvaluateJavaScriptAsync(_jsHideModalMethod);
        }
        catch (Exception)
        {
            // unable to remove modal message
        }

    }

    public async Task ShowModalMessage()
    {
        try
        {
            await EvaluateJavaScriptAsync(_jsShowModalMethod);
        }
        catch (Exception)
        {
            // unable to evaluate
        }
    }

    public async Task<double> ZoomIn(double zoom)
    {
        try
        {
            // The new value is computed before the script runs, so it is returned even if the
            // script fails. For example, 1.25 becomes 1.35 and is clamped to 1.3.
            zoom = zoom + 0.1;
            if (zoom > _zoomMax)
                zoom = _zoomMax;

            // The invariant culture always writes a dot as the decimal separator. A culture that
            // uses a comma would produce "1,3", which JavaScript reads as two arguments.
            await EvaluateJavaScriptAsync($"SetZoom({zoom.ToString(CultureInfo.InvariantCulture)})");
        }
        catch (Exception)
        {
            // unable to evaluate
        }

        return zoom;
    }

    public async Task<double> ZoomOut(double zoom)
    {
        try
        {
            zoom = zoom - 0.1;
            if (zoom < _zoomMin)
                zoom = _zoomMin;

            await EvaluateJavaScriptAsync($"SetZoom({zoom.ToString(CultureInfo.InvariantCulture)})");
        }
        catch (Exception)
        {
            // unable to evaluate
        }

        return zoom;
    }

    public async Task<double> SetZoom(double zoom)
    {
        try
        {
            // An out-of-range value is reset to 0.8 rather than clamped, so 2.0 gives 0.8, not
            // 1.3.
            if (zoom < _zoomMin || zoom > _zoomMax )
                zoom = 0.8;

            await EvaluateJavaScriptAsync($"SetZoom({zoom.ToString(CultureInfo.InvariantCulture)})");
        }
        catch (Exception)
        {
            // unable to evaluate
        }

        return zoom;
    }

    public async Task EvalJSAsync(string jsFunction)
    {
        try
        {
            await EvaluateJavaScriptAsync(jsFunction);
        }
        catch (Exception)
        {
        }
    }

    public async Task<string> EvalJSAsyncString(string jsFunction, bool unescapeText = true)
    {
        try
        {
           var r = await EvaluateJavaScriptAsync(jsFunction);
            // Both a null result and a failed evaluation give an empty string, so callers cannot
            // tell them apart.
            if (r == null)
                return "";

            return (unescapeText) ? JavascriptUnescape(r) : r;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public async Task<bool> EvalJSAsyncBool(string jsFunction)
    {
        try
        {
            var r = await EvaluateJavaScriptAsync(jsFunction);
            if (r == null)
                return false;

            // Only the exact string "1" counts as true; values such as "true" or "0" give false.
            return "1".Equals(r);
        }
        catch (Exception)
        {
            return false;
        }
    }


    /// <summary>  
    /// Converts the string with escape  
    /// sequences into an unescaped string.  
    /// See <seealso href="https://stackoverflow.com/questions/15630359/unescape-javascript-escaped-string-in-c-sharp?msclkid=964c0df9c4e011ecaf105f6c1efa734f" />
    /// </summary>  
    /// <param name="encoded">Encoded string</param>  
    /// <returns>The unescaped string</returns> 
    /// 
    private static string JavascriptUnescape(string encoded)
    {

        if (encoded == null)
            encoded = "";
        else
        {
            // n, t, \\, ', "
            int charPosition = encoded.IndexOf('\\');
            // The loop stops when the backslash is the last character, so a trailing lone
            // backslash is kept.
            while (charPosition >= 0 && encoded.Length > charPosition + 1)
            {
                switch (encoded[charPosition + 1])
                {
                    case 'n':
                        encoded = encoded.Substring(0, charPosition) + 
                            Environment.NewLine + 
                            encoded.Substring(charPosition + 2);
                        break;
                    case 't':
                        encoded = encoded.Substring(0, charPosition) + 
                            "\t" + 
                            encoded.Substring(charPosition + 2);
                        break;
                    case '\\':
                        encoded = encoded.Substring(0, charPosition) + 
                            "\\" + 
                            encoded.Substring(charPosition + 2);
                        break;
                    case '"':
                        encoded = encoded.Substring(0, charPosition) +
                            "\"" +
                            encoded.Substring(charPosition + 2);
                        break;
                    case '\'':
                        encoded = encoded.Substring(0, charPosition) +
                            "'" +
                            encoded.Substring(charPosition + 2);
                        break;
                    // Any other escape, such as a backslash before "x", is left unchanged and
                    // scanning moves on.
                    default:
                        break;
                }
                // The search resumes after the replaced character. For example, a doubled
                // backslash followed by n becomes one backslash plus n, and that backslash is not
                // read again as a newline escape.
                charPosition = encoded.IndexOf('\\', charPosition + 1);
            }            
        }
        return encoded;
    }

}
