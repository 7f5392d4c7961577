/*
 * Builds an inline script tag that shows the message in a browser alert; the text is escaped for a
 * JavaScript string literal and padded with a space on each side.
 */
using System.Web;

namespace Web_App_Licensing.Services.JavaScript
{
    public static class JavascriptService
    {
        public static string JsMessageAlerte(string message)
        {
            return "<script>alert(' " + HttpUtility.JavaScriptStringEncode(message) + " ');</script>";
        }
    }
}
