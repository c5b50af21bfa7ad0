// Stand-in for the recording server's web interface: an HttpListener on 127.0.0.1 that serves
// the home page, the schedule, playing, recording and recorded XML, the RSS feeds and the HTML
// pages SageTray asks for, from a schedule data file whose times are minutes from the server's start.
// Usage: SageServer.exe [--port 8080] [--data schedule.xml] [--install DIR] [--user U --password P]
// With --install it records DIR in the registry value the client reads for the install folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace SageServer
{
    static class Program
    {
        static string s_sDataFile;
        static readonly DateTime s_started = DateTime.Now;
        static string s_sUser;
        static string s_sPassword;

        static int Main(string[] args)
        {
            string sPort = "8080";
            string sInstall = null;
            s_sDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schedule.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": sPort = args[i + 1]; break;
                    case "--data": s_sDataFile = Path.GetFullPath(args[i + 1]); break;
                    case "--install": sInstall = Path.GetFullPath(args[i + 1]); break;
                    case "--user": s_sUser = args[i + 1]; break;
                    case "--password": s_sPassword = args[i + 1]; break;
                }
            }

            if (sInstall != null)
            {
                // As an installation would: the client reads LastInstallDir and adds SageTV\SageTv.exe.
                // Flushed before listening, as Mono otherwise writes the value a few seconds later.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Frey Technologies"))
                {
                    key.SetValue("LastInstallDir", sInstall.TrimEnd('/') + "/");
                    key.Flush();
                }
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + sPort + "/");
            if (s_sUser != null)
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            listener.Start();
            Console.Error.WriteLine("recording server stand-in on 127.0.0.1:" + sPort + ", data " + s_sDataFile);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("error: " + ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Serve(HttpListenerContext context)
        {
            string sPath = context.Request.Url.AbsolutePath;
            string sQuery = context.Request.Url.Query;
            Console.Error.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);

            if (s_sUser != null)
            {
                HttpListenerBasicIdentity identity = (context.User != null) ? context.User.Identity as HttpListenerBasicIdentity : null;
                if (identity == null || identity.Name != s_sUser || identity.Password != s_sPassword)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SageTV\"");
                    return;
                }
            }

            Schedule schedule = new Schedule(s_sDataFile, s_started);
            string sBody;
            string sType = "text/xml";
            if (sPath == "/sage/Home" && sQuery.Contains("xml=currplaying"))
                sBody = schedule.ToXml(schedule.Playing);
            else if (sPath == "/sage/Home" && sQuery.Contains("xml=currrecording"))
                sBody = schedule.ToXml(schedule.Recording);
            else if (sPath == "/sage/RecordingSchedule" && sQuery.Contains("xml=yes"))
                sBody = schedule.ToXml(schedule.Scheduled);
            else if (sPath == "/sage/Recordings" && sQuery.Contains("xml=yes"))
                sBody = schedule.ToXml(schedule.Recorded);
            else if (sPath == "/sagepublic/Rss/Conflicts")
                sBody = Rss("Conflicts", schedule.Conflicts);
            else if (sPath == "/sagepublic/Rss/RecordingSchedule")
                sBody = Rss("Recording Schedule", schedule.Titles(schedule.Scheduled));
            else
            {
                sType = "text/html";
                sBody = Page(sPath, context.Request.QueryString, schedule);
                if (sBody == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(sBody);
            context.Response.ContentType = sType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static string Rss(string sTitle, List<string> items)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>" + SecurityElement.Escape(sTitle) + "</title>");
            foreach (string sItem in items)
                sb.Append("<item><title>" + SecurityElement.Escape(sItem) + "</title></item>");
            return sb.Append("</channel></rss>").ToString();
        }

        static string Page(string sPath, System.Collections.Specialized.NameValueCollection query, Schedule schedule)
        {
            Dictionary<string, string> headings = new Dictionary<string, string>
            {
                { "/sage/Home", "Home" },
                { "/sage/RecordingSchedule", "Recording Schedule" },
                { "/sage/Favorites", "Favorites" },
                { "/sage/EpgGrid", "Program Guide" },
                { "/sage/Conflicts", "Conflicts" },
                { "/sage/DetailedInfo", "Details" },
            };
            string sHeading;
            if (!headings.TryGetValue(sPath, out sHeading))
                return null;
            string sItem = "";
            string sId = query["AiringId"] ?? query["MediaFileId"];
            if (sId != null)
            {
                Show show = schedule.Find(sId);
                sItem = "<p>" + SecurityElement.Escape(show != null ? show.Title + " " + show.Episode : "No airing or media file " + sId) + "</p>";
            }
            return "<html><head><title>" + sHeading + "</title></head><body><h1>" + sHeading + "</h1>" + sItem + "</body></html>";
        }
    }

    class Show
    {
        public string Id, Title, Episode, Channel;
        public DateTime Start, Stop;
        public bool Playing;
    }

    /// <summary>
    /// The data file read against the clock: shows that began and have not ended are recording,
    /// those to come are scheduled, those that ended are recorded; playing ones are marked.
    /// </summary>
    class Schedule
    {
        public List<Show> Shows = new List<Show>();
        public List<string> Conflicts = new List<string>();
        public Dictionary<string, string> Channels = new Dictionary<string, string>();
        DateTime m_now = DateTime.Now;

        public Schedule(string sFile, DateTime started)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(sFile);
            foreach (XmlElement channel in doc.SelectNodes("//channel"))
                Channels[channel.GetAttribute("id")] = channel.GetAttribute("number");
            foreach (XmlElement conflict in doc.SelectNodes("//conflict"))
                Conflicts.Add(conflict.GetAttribute("title"));
            foreach (XmlElement element in doc.SelectNodes("//show"))
            {
                Show show = new Show();
                show.Id = element.GetAttribute("id");
                show.Title = element.GetAttribute("title");
                show.Episode = element.GetAttribute("episode");
                show.Channel = element.GetAttribute("channel");
                show.Start = started.AddMinutes(double.Parse(element.GetAttribute("start"), System.Globalization.CultureInfo.InvariantCulture));
                show.Stop = show.Start.AddMinutes(double.Parse(element.GetAttribute("duration"), System.Globalization.CultureInfo.InvariantCulture));
                show.Playing = element.GetAttribute("playing") == "true";
                Shows.Add(show);
            }
        }

        public List<Show> Playing { get { return Shows.FindAll(s => s.Playing); } }
        public List<Show> Recording { get { return Shows.FindAll(s => !s.Playing && s.Start <= m_now && m_now < s.Stop); } }
        public List<Show> Scheduled { get { return Shows.FindAll(s => !s.Playing && s.Start > m_now); } }
        public List<Show> Recorded { get { return Shows.FindAll(s => !s.Playing && s.Stop <= m_now); } }

        public Show Find(string sId)
        {
            return Shows.Find(s => s.Id == sId);
        }

        public List<string> Titles(List<Show> shows)
        {
            return shows.ConvertAll(s => s.Title);
        }

        public string ToXml(List<Show> shows)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><sageShowInfo><channelList>");
            foreach (KeyValuePair<string, string> channel in Channels)
                sb.Append("<channel channelId=\"" + channel.Key + "\" channelNumber=\"" + SecurityElement.Escape(channel.Value) + "\"/>");
            sb.Append("</channelList><showList>");
            foreach (Show show in shows)
            {
                string sStart = XmlConvert.ToString(show.Start, XmlDateTimeSerializationMode.Local);
                int nDuration = (int)(show.Stop - show.Start).TotalSeconds;
                sb.Append("<show epgId=\"EP" + show.Id + "\"><title>" + SecurityElement.Escape(show.Title) + "</title>");
                if (show.Episode != "")
                    sb.Append("<episode>" + SecurityElement.Escape(show.Episode) + "</episode>");
                sb.Append("<airing channelId=\"" + show.Channel + "\" duration=\"" + nDuration + "\" sageDbId=\"" + show.Id + "\" startTime=\"" + sStart + "\">");
                if (show.Start <= m_now)
                {
                    // What has been recorded so far is a media file.
                    DateTime mediaStop = (show.Stop < m_now) ? show.Stop : m_now;
                    sb.Append("<mediafile type=\"TV\" duration=\"" + (int)(mediaStop - show.Start).TotalSeconds + "\" startTime=\"" + sStart + "\"/>");
                }
                sb.Append("</airing></show>");
            }
            return sb.Append("</showList></sageShowInfo>").ToString();
        }
    }
}
