/*
 * Fetches an XML document over HTTP through a given proxy and turns it into a VersionInfo
 * describing the latest release. CheckForUpdates calls GetWebPage for the raw text, then reads
 * four elements found anywhere in the document by XPath, parsing the latestversion text into a
 * Version. A failed download yields an empty string, so the caller gets null instead of a
 * VersionInfo.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;

namespace TalraTor
{
    public class RemoteVersionChecker
    {
        /// <summary>
        /// Private constructor: the class is used only through its static method.
        /// </summary>
        private RemoteVersionChecker() { }

        public static VersionInfo CheckForUpdates(string url, WebProxy proxy)
        {
            VersionInfo result = null;
            var xmlResult = new XmlDocument();
            // With no resolver, the loaded XML cannot pull in external DTDs or entities.
            xmlResult.XmlResolver = null;

            var stringResult = GetWebPage(url, proxy);

            if (!String.IsNullOrEmpty(stringResult))
            {
                xmlResult.LoadXml(stringResult);
                result = new VersionInfo();
                // SelectSingleNode returns null when an element is absent, so a missing element
                // throws NullReferenceException here instead of leaving the property empty.
                result.MsgUptodate = xmlResult.SelectSingleNode("//msguptodate").InnerText;
                result.MsgNewVersion = xmlResult.SelectSingleNode("//msgnewversion").InnerText;
                var latestVersionString = xmlResult.SelectSingleNode("//latestversion").InnerText;
                result.LatestVersionUrl = xmlResult.SelectSingleNode("//latestversionurl").InnerText;
                // The Version constructor accepts two to four numeric parts, e.g. "1.2.3", and
                // throws on any other format.
                result.LatestVersion = new Version(latestVersionString);
            }

            return result;
        }

        private static string GetWebPage(string URL, WebProxy proxy)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(URL));
            webRequest.Method = "GET";
            webRequest.MaximumAutomaticRedirections = 4;
            // This limit is measured in kilobytes, so response headers may total up to 4 KB.
            webRequest.MaximumResponseHeadersLength = 4;
            webRequest.ContentLength = 0;
            StreamReader sr = null;
            HttpWebResponse response = null;
            string strResult = string.Empty;
            webRequest.Proxy = proxy;
            try
            {
                //Get the response
                response = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                
                //Get the page
                strResult = sr.ReadToEnd();
            }
            catch (Exception)
            {
                // Any exception becomes an empty string, which CheckForUpdates treats as "no
                // result" and returns null.
                strResult = string.Empty;
            }
            finally
            {
                response?.Close();
                sr?.Close();
            }
            return strResult;
        }


        public class VersionInfo
        {
            public string MsgUptodate { get; set; }
            public string MsgNewVersion { get; set; }
            public Version LatestVersion { get; set; }
            public string LatestVersionUrl { get; set; }
        }
    }
}
