/*
 * Test helpers: reflection access to FormMain's members, an HTTP server that plays the recording
 * server's web interface from a table of pages, a raw TCP peer acting as an SMTP or plain HTTP
 * server, and a base class giving each test its own working folder. The assembly attribute makes
 * tests run one at a time. That matters because the base class changes the process-wide current
 * directory and FormMain's m_appData is static. ServeSchedule and ShowsXml build pages in the
 * shape WebSchedule's ReadEntries parses, and DataFor points a SageTrayData at a TestWebServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using SageTray;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SageTray.Tests
{
    /// <summary>
    /// Reaches FormMain's own members, as the program joins them, by name.
    /// </summary>
    static class Members
    {
        /// <summary>
        /// Covers static and instance, public and private members of the type itself.
        /// </summary>
        const BindingFlags c_flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Get(object target, string sName)
        {
            // A Type as target means a static member, looked up with a null instance; any other
            // object is the instance, searched by its runtime type.
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            FieldInfo field = type.GetField(sName, c_flags);
            if (field != null)
                return field.GetValue(instance);
            // When the name is neither a field nor a property, GetProperty returns null and this
            // line throws NullReferenceException.
            return type.GetProperty(sName, c_flags).GetValue(instance);
        }

        public static void Set(object target, string sName, object value)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            FieldInfo field = type.GetField(sName, c_flags);
            if (field != null)
                field.SetValue(instance, value);
            else
                type.GetProperty(sName, c_flags).SetValue(instance, value);
        }

        public static object Call(object target, string sName, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            try
            {
                // GetMethod throws AmbiguousMatchException when the name has overloads.
                return type.GetMethod(sName, c_flags).Invoke(instance, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception so tests see its type rather than
                // TargetInvocationException; its stack trace now starts here.
                throw ex.InnerException;
            }
        }
    }

    /// <summary>
    /// A recording server's web interface for one test: each page is looked up by path and query;
    /// with a user set, it asks for basic authentication; a delay holds every answer back.
    /// </summary>
    sealed class TestWebServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public string User;
        public string Password;
        public int DelayMs;
        public readonly int Port;

        public TestWebServer()
        {
            Port = FreePort();
            m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            // Allowing Anonymous as well as Basic lets a request without credentials reach Serve,
            // where it is recorded in Requests and gets the 401 from Serve when User is set.
            m_listener.AuthenticationSchemes = AuthenticationSchemes.Basic | AuthenticationSchemes.Anonymous;
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and released
            // for the HttpListener to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int nPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return nPort;
        }

        void Serve()
        {
            // Runs until Dispose closes the listener, which makes GetContext throw and the thread
            // return.
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); } catch { return; }
                // The key is the raw URL with its query. The lookup below tries it first and then
                // the path alone, so a page stored under /sage/Home answers /sage/Home with any
                // query, while an exact key wins.
                string sKey = context.Request.RawUrl;
                // Locked because this background thread adds while other threads may read the
                // list.
                lock (Requests) Requests.Add(sKey);
                // The delay comes before the authentication check, so 401 and 404 answers are held
                // back too.
                Thread.Sleep(DelayMs);
                HttpListenerBasicIdentity identity = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
                string sBody;
                // Without a User there is no check; with one, a missing identity or a wrong name
                // or password gets a 401 with a challenge, so a client can retry with credentials.
                if (User != null && (identity == null || identity.Name != User || identity.Password != Password))
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                }
                else if (Pages.TryGetValue(sKey, out sBody) || Pages.TryGetValue(context.Request.Url.AbsolutePath, out sBody))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(sBody);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                    context.Response.StatusCode = 404;
                // Close can throw when the client has already gone, for example after timing out;
                // that is ignored so the loop goes on.
                try { context.Response.Close(); } catch { }
            }
        }

        /// <summary>
        /// Serves the schedule pages of SageTrayData's paths: each list is of shows given as
        /// (id, title, episode, channel id, start in minutes from now, duration in minutes).
        /// </summary>
        public void ServeSchedule(object[][] playing, object[][] recording, object[][] scheduled, object[][] recorded, params string[] conflicts)
        {
            // A fresh SageTrayData gives the default paths, so these keys match WebSchedule's
            // requests only while the form under test keeps those defaults.
            SageTrayData data = new SageTrayData();
            Pages[data.WebServerHomePath] = "<html>home</html>";
            Pages[data.WebServerScheduleXmlPath] = ShowsXml(scheduled);
            // Stored under the path plus base context, the same concatenation WebSchedule.Update
            // requests.
            Pages[data.WebServerPlayingXmlPath + data.WebServerPlayingBaseContext] = ShowsXml(playing);
            Pages[data.WebServerRecordingXmlPath] = ShowsXml(recording);
            Pages[data.WebServerRecordedXmlPath] = ShowsXml(recorded);
            // Conflict titles are inserted as given, so they must be valid XML text.
            string sRss = "<rss><channel>";
            foreach (string s in conflicts)
                sRss += "<item><title>" + s + "</title></item>";
            Pages[data.WebServerConflictsRssPath] = sRss + "</channel></rss>";
        }

        public static string ShowsXml(object[][] shows)
        {
            DateTime now = DateTime.Now;
            // Two fixed channels map id 1 to number 7 and id 2 to number 11; a show on any other
            // channel id gets no number from ReadEntries.
            StringBuilder sb = new StringBuilder("<sageShowInfo><channelList><channel channelId=\"1\" channelNumber=\"7\"/><channel channelId=\"2\" channelNumber=\"11\"/></channelList><showList>");
            // A null list serves an empty show list.
            foreach (object[] show in shows ?? new object[0][])
            {
                // Start is minutes from now. For example, { 5, "News", "", 1, -10, 30 } started
                // ten minutes ago and lasts 1800 seconds, and its media file is given half that,
                // 900 seconds.
                string sStart = XmlConvert.ToString(now.AddMinutes(Convert.ToDouble(show[4])), XmlDateTimeSerializationMode.Local);
                sb.AppendFormat("<show epgId=\"EP{0}\"><title>{1}</title><episode>{2}</episode><airing channelId=\"{3}\" duration=\"{4}\" sageDbId=\"{0}\" startTime=\"{5}\"><mediafile type=\"TV\" duration=\"{6}\" startTime=\"{5}\"/></airing></show>",
                    show[0], show[1], show[2], show[3], Convert.ToInt32(show[5]) * 60, sStart, Convert.ToInt32(show[5]) * 30);
            }
            return sb.Append("</showList></sageShowInfo>").ToString();
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }

    /// <summary>
    /// A one-connection-at-a-time TCP peer for one test: an SMTP server that keeps the data of
    /// every mail, or an HTTP server (also as a proxy) that answers every request with one page.
    /// </summary>
    sealed class TestTcpServer : IDisposable
    {
        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string m_sPage;
        public string Received = "";
        /// <summary>
        /// Read from the listener each time, since the port chosen for 0 is known only after Start.
        /// </summary>
        public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

        public TestTcpServer(string sPage)
        {
            m_sPage = sPage;
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); } catch { return; }
                using (client)
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // With a page, it acts as HTTP. It reads past the request headers to the blank
                    // line and sends one fixed HTTP/1.0 answer whatever was asked, which also
                    // serves a client using it as a proxy. Content-Length counts UTF-8 bytes,
                    // matching StreamWriter's default UTF-8 encoding.
                    if (m_sPage != null)
                    {
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        writer.Write("HTTP/1.0 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(m_sPage) + "\r\n\r\n" + m_sPage);
                        continue;
                    }
                    // Otherwise it acts as SMTP: it greets with 220 and answers each command with
                    // 250, DATA with 354 and then 250 once a lone dot ends the data, and QUIT with
                    // 221.
                    writer.WriteLine("220 test");
                    string sLine;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        if (sLine.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go on");
                            StringBuilder data = new StringBuilder();
                            while ((sLine = reader.ReadLine()) != null && sLine != ".")
                                data.AppendLine(sLine);
                            // Mails from all connections are appended in turn, and dot-stuffed
                            // lines keep their extra dot.
                            Received += data.ToString();
                        }
                        writer.WriteLine(sLine != null && sLine.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    }
                }
            }
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }

    /// <summary>
    /// Each test runs in a folder of its own, where FormMain keeps its settings file.
    /// </summary>
    public abstract class FormMainTestBase : IDisposable
    {
        readonly string m_sFolder;
        /// <summary>
        /// The field initializer runs before the constructor body changes the current directory, so
        /// Dispose can return to the folder that was current before.
        /// </summary>
        readonly string m_sPreviousFolder = Environment.CurrentDirectory;
        readonly List<FormMain> m_forms = new List<FormMain>();

        protected FormMainTestBase()
        {
            // A new GUID gives each test a folder no other test shares; the current directory is
            // process-wide, which is why tests must not run in parallel.
            m_sFolder = Path.Combine(Path.GetTempPath(), "sagetray-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_sFolder);
            Environment.CurrentDirectory = m_sFolder;
        }

        /// <summary>
        /// A FormMain with its settings and schedule set up as FormMain_Load and
        /// RestartStatusChecks leave them, pointed at the server given.
        /// </summary>
        internal FormMain CreateForm(SageTrayData appData)
        {
            FormMain form = new FormMain();
            m_forms.Add(form);
            // m_appData is static on FormMain, so every form in the process sees the data set
            // last.
            Members.Set(typeof(FormMain), "m_appData", appData);
            if (appData != null)
                Members.Call(form, "CloseStatusResources");
            return form;
        }

        internal static SageTrayData DataFor(TestWebServer server)
        {
            SageTrayData data = new SageTrayData();
            data.ServerAddress = "127.0.0.1";
            data.WebServerPort = server.Port;
            // Only address, port and timeout are set; all paths keep SageTrayData's defaults, the
            // same ones ServeSchedule serves.
            data.WebServerTimeoutSecs = 2;
            return data;
        }

        public void Dispose()
        {
            foreach (FormMain form in m_forms)
            {
                // This checks the static data shared by all forms, not a value of each form.
                if (Members.Get(typeof(FormMain), "m_appData") != null)
                    Members.Call(form, "CloseStatusResources");
                form.Dispose();
            }
            Environment.CurrentDirectory = m_sPreviousFolder;
            // A failed delete, for example with a file still open, is ignored, so cleanup does not
            // fail the test.
            try { Directory.Delete(m_sFolder, true); } catch { }
        }
    }
}
