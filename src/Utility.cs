using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace SageTray
{
    static class Utility
    {
        #region XML helpers
        /// <summary>
        /// A missing attribute gives "".
        /// </summary>
        public static string GetXmlAttributeAsString(XmlNode node, string sName)
        {
            XmlAttribute attribute = (node.Attributes != null) ? node.Attributes[sName] : null;
            return (attribute == null) ? "" : attribute.Value;
        }

        /// <summary>
        /// A missing attribute gives 0; text that is not a number throws.
        /// </summary>
        public static int GetXmlAttributeAsInt(XmlNode node, string sName)
        {
            string sValue = GetXmlAttributeAsString(node, sName);
            return (sValue == "") ? 0 : int.Parse(sValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// XML date-times are read as local time. A missing attribute gives DateTime.MinValue.
        /// </summary>
        public static DateTime GetXmlAttributeAsDateTime(XmlNode node, string sName)
        {
            string sValue = GetXmlAttributeAsString(node, sName);
            return (sValue == "") ? DateTime.MinValue : XmlConvert.ToDateTime(sValue, XmlDateTimeSerializationMode.Local);
        }

        /// <summary>
        /// The inner text of the first node the XPath selects, or "" when none does.
        /// </summary>
        public static string GetXmlElementAsString(XmlNode node, string sXPath)
        {
            XmlNode nodeFound = node.SelectSingleNode(sXPath);
            return (nodeFound == null) ? "" : nodeFound.InnerText;
        }
        #endregion

        #region Web helpers
        /// <summary>
        /// An HTTP GET whose body goes into bytes. An HTTP error or a timeout throws a WebException.
        /// </summary>
        public static void GetUrlFeed(ref byte[] bytes, string sUrl, int nTimeoutMs, NetworkCredential credentials)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
            request.Timeout = nTimeoutMs;
            request.ReadWriteTimeout = nTimeoutMs;
            request.KeepAlive = false;
            if (credentials != null)
            {
                request.Credentials = credentials;
                request.PreAuthenticate = true;
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // An error response still holds its connection until it is closed.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                throw;
            }

            using (response)
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                bytes = memory.ToArray();
            }
        }

        /// <summary>
        /// Opens http[s]://[user:password@]server:port/path, with the default browser or with
        /// Internet Explorer. Paths may come with or without their leading slash.
        /// </summary>
        public static void OpenWebPage(string sPath, bool bDefaultBrowser, string sServer, int nPort, bool bSsl,
            bool bAutoLogin, string sUser, string sPassword)
        {
            string sUrl = (bSsl ? "https://" : "http://");
            if (bAutoLogin)
            {
                sUrl += Uri.EscapeDataString(sUser) + ":" + Uri.EscapeDataString(sPassword) + "@";
            }
            sUrl += sServer + ":" + nPort.ToString() + "/" + sPath.TrimStart('/');

            if (bDefaultBrowser)
            {
                Process.Start(sUrl);
            }
            else
            {
                Process.Start("iexplore.exe", sUrl);
            }
        }
        #endregion
    }
}
