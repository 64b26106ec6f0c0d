/*
 * Drives the example host's ASP.NET pages over HTTP for the tests. Browser sends each request and
 * wraps the reply in a WebPage, whose regex helpers read the returned HTML: the form's action,
 * full field names, label text, postback targets and the current form values. Post and Upload
 * start from the FormFields of a page already fetched, apply the changes, and send them to that
 * page's form action, so every postback needs a WebPage from an earlier Get or Post. Redirects are
 * not followed: a 302 comes back as its own WebPage with Location set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace MiriTia.Tests
{
    /// <summary>
    /// Uses the example host's pages as a browser does: GET a page, then post its form back with
    /// every field the browser would send (hidden fields, text, selected options, checked boxes),
    /// some of them changed, and the button that was clicked or the __EVENTTARGET it names.
    /// </summary>
    internal class Browser
    {
        /// <summary>
        /// The base address comes from MIRITIA_URL when that variable is set, otherwise the local
        /// default; relative paths given to Get are resolved against it.
        /// </summary>
        private static readonly Uri Host = new Uri(Environment.GetEnvironmentVariable("MIRITIA_URL") ?? "http://127.0.0.1:8081");
        /// <summary>
        /// With automatic redirects off, a test sees the redirect status and Location header
        /// itself, as the Edit and Customize checks need, instead of the page redirected to.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public WebPage Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, new Uri(Host, path)));
        }

        /// <summary>Posts the page's form; a field is named by the end of its name, after the last '$'.</summary>
        public WebPage Post(WebPage page, params (string name, string value)[] changes)
        {
            return Send(page, new FormUrlEncodedContent(Fields(page, changes)));
        }

        /// <summary>Posts the page's form as multipart, with a file in the named file field unless it is null.</summary>
        public WebPage Upload(WebPage page, string fileField, string fileContent, params (string name, string value)[] changes)
        {
            var content = new MultipartFormDataContent();
            foreach (var field in Fields(page, changes))
                content.Add(new StringContent(field.Value), field.Key);
            // A null file leaves the file part out entirely, which is how the missing-file case is
            // posted; FormFields skips file inputs, so no empty part is sent for that field
            // either.
            if (fileContent != null)
                content.Add(new StringContent(fileContent), page.FieldName(fileField), "settings.json");
            return Send(page, content);
        }

        private static Dictionary<string, string> Fields(WebPage page, (string name, string value)[] changes)
        {
            var fields = page.FormFields();
            // Changes are applied in order, so a later change to the same field wins.
            foreach (var (name, value) in changes)
            {
                // Names beginning with __ (such as __EVENTTARGET) or already holding a $ are used
                // as given; any other name is a suffix resolved to the first full name ending in $
                // plus that suffix, e.g. txtBoxMiriTiaName becomes a name like
                // a$b$txtBoxMiriTiaName.
                var key = name.StartsWith("__") || name.Contains("$") ? name : page.FieldName(name);
                // A null value removes the field, which is how an unchecked box is posted.
                if (value == null)
                    fields.Remove(key);
                else
                    fields[key] = value;
            }
            return fields;
        }

        private WebPage Send(WebPage page, HttpContent content)
        {
            // The action is resolved against the page's own URL, so a relative action keeps the
            // path of the page that was posted.
            return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(page.Url, page.FormAction)) { Content = content });
        }

        public WebPage Send(HttpRequestMessage request)
        {
            // Blocks on the async calls; the body is read in full even for redirects.
            var response = client.SendAsync(request).Result;
            return new WebPage(request.RequestUri, response.StatusCode, response.Headers.Location, response.Content.ReadAsStringAsync().Result);
        }
    }

    internal class WebPage
    {
        public WebPage(Uri url, HttpStatusCode status, Uri location, string html)
        {
            Url = url;
            Status = status;
            Location = location;
            Html = html;
        }

        public Uri Url { get; }
        public HttpStatusCode Status { get; }
        public Uri Location { get; }
        public string Html { get; }

        public string FormAction
        {
            // Takes the first form tag's action and decodes entities such as &amp; in its query
            // string.
            get { return WebUtility.HtmlDecode(Regex.Match(Html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value); }
        }

        public string FieldName(string suffix)
        {
            // First throws when no name ends with $ plus the suffix, so a misspelled field fails
            // the test at once.
            return Regex.Matches(Html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value)
                .First(n => n.EndsWith("$" + suffix));
        }

        /// <summary>The text of the element with the given id ending (a label or a div).</summary>
        public string Text(string idSuffix)
        {
            // Captures the text up to the next '<', so only an element starting with plain text
            // yields it; null when no id ends with _ plus the suffix.
            var match = Regex.Match(Html, "id=\"[^\"]*_" + idSuffix + "\"[^>]*>([^<]*)<");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>The __EVENTTARGET that a control's __doPostBack link or button posts.</summary>
        public string PostBackTarget(string suffix)
        {
            // The HTML is decoded first because the call's quotes may be written as entities
            // inside an attribute; an empty string comes back when no call names the suffix.
            return Regex.Match(WebUtility.HtmlDecode(Html), "__doPostBack\\('([^']*\\$" + suffix + ")'").Groups[1].Value;
        }

        public bool IsChecked(string suffix)
        {
            // Counts the box as checked when the word checked appears after its name anywhere
            // later in the same input tag.
            return Regex.IsMatch(Html, "<input [^>]*name=\"[^\"]*\\$" + suffix + "\"[^>]*checked");
        }

        public Dictionary<string, string> FormFields()
        {
            var fields = new Dictionary<string, string>();
            // Inputs follow browser rules: submit and file inputs are left out, an unchecked box
            // sends nothing, a checked one sends on, and a missing value sends an empty string.
            foreach (Match input in Regex.Matches(Html, "<input ([^>]*)/?>"))
            {
                var type = Attribute(input.Value, "type");
                var name = Attribute(input.Value, "name");
                if (name == null || type == "submit" || type == "file" || (type == "checkbox" && !input.Value.Contains("checked")))
                    continue;
                fields[name] = type == "checkbox" ? "on" : Attribute(input.Value, "value") ?? "";
            }
            foreach (Match area in Regex.Matches(Html, "<textarea [^>]*name=\"([^\"]*)\"[^>]*>([^<]*)</textarea>"))
                fields[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value).TrimStart('\r', '\n');
            // A select sends its selected option's value, or the first value listed when none is
            // marked; only selected="selected" written just before value is recognised.
            foreach (Match select in Regex.Matches(Html, "<select [^>]*name=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                var selected = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                fields[select.Groups[1].Value] = selected.Success ? selected.Groups[1].Value : Regex.Match(select.Groups[2].Value, "value=\"([^\"]*)\"").Groups[1].Value;
            }
            return fields;
        }

        private static string Attribute(string tag, string name)
        {
            // The leading word boundary stops a lookup of name from matching a longer attribute
            // ending in it, such as fullname=.
            var match = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
