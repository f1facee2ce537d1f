using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WebAutomater
{
    public delegate void LoadingEventHandler(object sender);

    /// <summary>
    /// The browser the internet filers drive: each navigation is an HTTP request that keeps the site's cookies and
    /// follows its redirects, and the page reached is read as source. A non-empty expected text must be part of the
    /// page title (any case), or UnexpectedPageException is thrown. The appSetting "WebAutomaterHostMap"
    /// ("host=http://address:port;host2=...") sends a site's host to another address (a stand-in); URL still
    /// names the site.
    /// </summary>
    public class InternetExplorer
    {
        private readonly CookieContainer cookies = new CookieContainer();
        private string source = string.Empty;

        /// <summary>
        /// Raised as each navigation starts.
        /// </summary>
        public event LoadingEventHandler Loading;

        /// <summary>
        /// The address of the page reached, after redirects.
        /// </summary>
        public string URL { get; private set; }

        public string Title
        {
            get { return WebUtility.HtmlDecode(Regex.Match(source, @"<title[^>]*>(?<t>.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups["t"].Value).Trim(); }
        }

        /// <summary>
        /// Nothing to show: there is no window.
        /// </summary>
        public void Show()
        {
        }

        /// <summary>
        /// Pages are read, not run, so there is no script to change.
        /// </summary>
        public void ExecuteScript(string code, string language)
        {
        }

        public void Navigate(string url)
        {
            Navigate(url, string.Empty);
        }

        public void Navigate(string url, string expected)
        {
            Load(url, null, null, expected);
        }

        /// <summary>
        /// Posts the fields url-encoded; each name and value is sent as given.
        /// </summary>
        public void PostFormData(string url, QueryPair[] fields, string expected)
        {
            Load(url, string.Join("&", fields.Select(f => f.Name + "=" + f.Value)), "Content-Type: application/x-www-form-urlencoded", expected);
        }

        /// <summary>
        /// Posts the body with the given header lines ("Name: value", separated by CR LF).
        /// </summary>
        public void PostFormData(string url, string body, string headers, string expected)
        {
            Load(url, body, headers, expected);
        }

        /// <summary>
        /// The hidden __VIEWSTATE field of the page reached from url, url-encoded if encode is set.
        /// </summary>
        public string GetViewState(string url, string expected, bool encode)
        {
            Navigate(url, expected);
            return GetViewState(encode);
        }

        /// <summary>
        /// The hidden __VIEWSTATE field of the current page, url-encoded if encode is set.
        /// </summary>
        public string GetViewState(bool encode)
        {
            Match m = GetMatch(@"<input[^>]*\sname=""__VIEWSTATE""[^>]*\svalue=""(?<v>[^""]*)""", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new PageFormatException(string.Format("The page {0} holds no view state.", URL));
            string value = WebUtility.HtmlDecode(m.Groups["v"].Value);
            return encode ? WebUtility.UrlEncode(value) : value;
        }

        /// <summary>
        /// The first match of the pattern in the current page's source, scripts included; never null.
        /// </summary>
        public Match GetMatch(string pattern, RegexOptions options)
        {
            return Regex.Match(source, pattern, options);
        }

        private void Load(string url, string body, string headers, string expected)
        {
            if (Loading != null)
                Loading(this);
            Uri uri = new Uri(url);
            for (int redirects = 0; ; redirects++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(MapHost(uri));
                request.CookieContainer = cookies;
                request.AllowAutoRedirect = false;
                if (body != null)
                {
                    request.Method = "POST";
                    foreach (string header in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string name = header.Substring(0, header.IndexOf(':')).Trim(), value = header.Substring(header.IndexOf(':') + 1).Trim();
                        if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            request.ContentType = value;
                        else
                            request.Headers[name] = value;
                    }
                    // A multipart body holds its files' bytes as ISO-8859-1 characters, one for each byte.
                    byte[] bytes = (headers.IndexOf("multipart/form-data", StringComparison.OrdinalIgnoreCase) >= 0 ? Encoding.GetEncoding("iso-8859-1") : Encoding.UTF8).GetBytes(body);
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(bytes, 0, bytes.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    // An error page is still the page reached.
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                {
                    string location = response.Headers["Location"];
                    if ((int)response.StatusCode / 100 == 3 && location != null && redirects < 20)
                    {
                        // A redirect is followed with a GET, as browsers do after a post.
                        uri = new Uri(uri, location);
                        body = null;
                        continue;
                    }
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        source = reader.ReadToEnd();
                    URL = uri.AbsoluteUri;
                }
                break;
            }
            if (!string.IsNullOrEmpty(expected) && Title.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
                throw new UnexpectedPageException(string.Format("Expected a page titled \"{0}\" but reached \"{1}\" at {2}.", expected, Title, URL));
        }

        /// <summary>
        /// The address the appSetting "WebAutomaterHostMap" sends the URL's host to, or the URL itself.
        /// </summary>
        private static Uri MapHost(Uri uri)
        {
            foreach (string entry in (ConfigurationManager.AppSettings["WebAutomaterHostMap"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split(new[] { '=' }, 2);
                if (uri.Host.Equals(pair[0].Trim(), StringComparison.OrdinalIgnoreCase))
                    return new Uri(new Uri(pair[1].Trim()), uri.PathAndQuery);
            }
            return uri;
        }
    }
}
