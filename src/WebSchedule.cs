/*
 * Fetches the recording server's web pages over HTTP or HTTPS and keeps what they list as four
 * lists of entries plus the conflict titles, which the count and flag properties read. Update
 * reads the home page, then the schedule XML, the conflicts RSS and the playing, recording and
 * recorded XML in that order. Each read goes through ReadXml and ReadPage, which publish the
 * current step and URL in the static progress fields before fetching. The lists are replaced only
 * after every page has been read and parsed, so a throw partway leaves the previous lists in
 * place. Update then builds a key from every airing's id and state and compares it with the last
 * one to report whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace SageTray
{
    /// <summary>
    /// The recording server's schedule as its web interface gives it: what is playing, recording,
    /// scheduled and recorded, and the conflicts. Update runs on the schedule update thread.
    /// </summary>
    class WebSchedule
    {
        /// <summary>
        /// Steps of Update in the order it reaches them; ReadPage sets each Reading_ value just
        /// before its fetch, and Done is set only after all lists have been replaced.
        /// </summary>
        public enum enumUpdateProgress
        {
            Idle,
            Reading_Home,
            Reading_Schedule,
            Reading_Conflicts,
            Reading_Playing,
            Reading_Recording,
            Reading_Recorded,
            Done,
        };

        // What the last update is fetching or reading now; CheckStatus writes both into its errors.
        public static string s_sProgress = "";
        /// <summary>
        /// Static, so it is shared by every instance; when Update throws, it stays at the step
        /// whose page failed.
        /// </summary>
        public static enumUpdateProgress s_eProgress = enumUpdateProgress.Idle;

        private string m_sServerAddress;
        private int m_nServerPort;
        private string m_sHomePath;
        private string m_sScheduleXmlPath;
        private string m_sConflictsRssPath;
        private string m_sPlayingXmlPath;
        private string m_sPlayingBaseContext;
        private string m_sRecordingXmlPath;
        private string m_sRecordedXmlPath;
        private int m_nTimeoutMs;
        /// <summary>
        /// Null before the first Update, and Update always builds a non-null key, so the first
        /// Update always reports a change.
        /// </summary>
        private string m_sLastAiringsKey = null;

        /// <summary>
        /// Update replaces these lists rather than filling them, so a caller holding a list from a
        /// property keeps the old one, while ClearEntries empties the current lists in place.
        /// </summary>
        private List<ScheduleEntry> m_listPlaying = new List<ScheduleEntry>();
        private List<ScheduleEntry> m_listRecording = new List<ScheduleEntry>();
        private List<ScheduleEntry> m_listScheduled = new List<ScheduleEntry>();
        private List<ScheduleEntry> m_listRecorded = new List<ScheduleEntry>();
        private List<string> m_listConflicts = new List<string>();

        public WebSchedule(string sServerAddress, int nServerPort, string sHomePath, string sScheduleXmlPath,
            string sConflictsRssPath, string sPlayingXmlPath, string sPlayingBaseContext, string sRecordingXmlPath,
            string sRecordedXmlPath, int nTimeoutMs)
        {
            m_sServerAddress = sServerAddress;
            m_nServerPort = nServerPort;
            m_sHomePath = sHomePath;
            m_sScheduleXmlPath = sScheduleXmlPath;
            m_sConflictsRssPath = sConflictsRssPath;
            m_sPlayingXmlPath = sPlayingXmlPath;
            m_sPlayingBaseContext = sPlayingBaseContext;
            m_sRecordingXmlPath = sRecordingXmlPath;
            m_sRecordedXmlPath = sRecordedXmlPath;
            m_nTimeoutMs = nTimeoutMs;
        }

        #region Properties
        public List<ScheduleEntry> PlayingEntries { get { return m_listPlaying; } }
        public List<ScheduleEntry> RecordingEntries { get { return m_listRecording; } }
        public List<ScheduleEntry> ScheduledEntries { get { return m_listScheduled; } }
        public List<ScheduleEntry> RecordedEntries { get { return m_listRecorded; } }
        public List<string> ScheduleConflicts { get { return m_listConflicts; } }

        /// <summary>
        /// Counts airings, not shows, so a show with two airings counts twice; ReadEntries sets
        /// every airing in the playing list to Playing.
        /// </summary>
        public int NumPlaying { get { return CountAirings(m_listPlaying, enumSageStates.Playing); } }
        /// <summary>
        /// Scheduled airings whose start has passed since the server listed them count as recording.
        /// </summary>
        public int NumRecording
        {
            // For example, 2 airings in the recording list plus 1 scheduled airing that
            // UpdateState marked Recording give 3.
            get { return CountAirings(m_listRecording, enumSageStates.Recording) + CountAirings(m_listScheduled, enumSageStates.Recording); }
        }
        /// <summary>
        /// A null state matches every airing, so this counts all scheduled airings, including those
        /// also counted by NumRecording and NumPending.
        /// </summary>
        public int NumScheduled { get { return CountAirings(m_listScheduled, null); } }
        public int NumPending { get { return CountAirings(m_listScheduled, enumSageStates.Pending); } }
        public int NumConflicts { get { return m_listConflicts.Count; } }

        public bool IsCurrentlyPlaying { get { return NumPlaying > 0; } }
        public bool IsCurrentlyRecording { get { return NumRecording > 0; } }
        public bool RecordingsPending { get { return NumPending > 0; } }
        public bool ConflictsExist { get { return m_listConflicts.Count > 0; } }
        #endregion

        /// <summary>
        /// Walks every airing of every entry and counts those whose State equals eState, or all of
        /// them when eState is null; an empty list gives 0.
        /// </summary>
        private static int CountAirings(List<ScheduleEntry> list, enumSageStates? eState)
        {
            int nCount = 0;
            foreach (ScheduleEntry entry in list)
                foreach (EntryAiring airing in entry.Airings)
                    if (eState == null || airing.State == eState)
                        nCount++;
            return nCount;
        }

        /// <summary>
        /// Empties the entry lists; the conflicts stay, so the icon keeps blinking.
        /// </summary>
        public void ClearEntries()
        {
            m_listPlaying.Clear();
            m_listRecording.Clear();
            m_listScheduled.Clear();
            m_listRecorded.Clear();
        }

        /// <summary>
        /// Reads every page of the schedule; a failure throws. Returns whether the airings or their
        /// states changed since the last update.
        /// </summary>
        public bool Update(bool bLoginRequired, bool bSsl, string sUser, string sPassword, int nWarningMinutes)
        {
            // Without a login, null credentials are passed and the requests carry no
            // authentication.
            NetworkCredential credentials = bLoginRequired ? new NetworkCredential(sUser, sPassword) : null;
            string sBaseUrl = (bSsl ? "https://" : "http://") + m_sServerAddress + ":" + m_nServerPort.ToString();

            // The home page tells that the server answers and takes the login.
            ReadPage(sBaseUrl + m_sHomePath, credentials, enumUpdateProgress.Reading_Home);

            // A null state keeps the states ScheduleEntry gave the scheduled airings, and
            // UpdateState then sets each one from nWarningMinutes; the other lists get fixed
            // states below.
            List<ScheduleEntry> listScheduled = ReadEntries(ReadXml(sBaseUrl + m_sScheduleXmlPath, credentials, enumUpdateProgress.Reading_Schedule), null);
            foreach (ScheduleEntry entry in listScheduled)
                foreach (EntryAiring airing in entry.Airings)
                    airing.UpdateState(nWarningMinutes);

            List<string> listConflicts = new List<string>();
            // Only the titles of the RSS items are kept; a feed without items gives no conflicts.
            XmlDocument docConflicts = ReadXml(sBaseUrl + m_sConflictsRssPath, credentials, enumUpdateProgress.Reading_Conflicts);
            foreach (XmlNode nodeTitle in docConflicts.SelectNodes("//item/title"))
                listConflicts.Add(nodeTitle.InnerText);

            // The base context is appended to the playing path, and the two are requested as one
            // URL.
            List<ScheduleEntry> listPlaying = ReadEntries(ReadXml(sBaseUrl + m_sPlayingXmlPath + m_sPlayingBaseContext, credentials, enumUpdateProgress.Reading_Playing), enumSageStates.Playing);
            List<ScheduleEntry> listRecording = ReadEntries(ReadXml(sBaseUrl + m_sRecordingXmlPath, credentials, enumUpdateProgress.Reading_Recording), enumSageStates.Recording);
            List<ScheduleEntry> listRecorded = ReadEntries(ReadXml(sBaseUrl + m_sRecordedXmlPath, credentials, enumUpdateProgress.Reading_Recorded), enumSageStates.Recorded);

            // Reached only when every read above succeeded; an exception from any page leaves the
            // previous lists and conflicts untouched.
            m_listPlaying = listPlaying;
            m_listRecording = listRecording;
            m_listScheduled = listScheduled;
            m_listRecorded = listRecorded;
            m_listConflicts = listConflicts;
            s_eProgress = enumUpdateProgress.Done;

            // Each list ends with a "|", so a playing airing 12 and a pending scheduled airing 30
            // give "12:Playing;||30:Pending;||". An airing that moves to another list changes the
            // key even when its id and state stay the same.
            string sAiringsKey = "";
            foreach (List<ScheduleEntry> list in new List<ScheduleEntry>[] { listPlaying, listRecording, listScheduled, listRecorded })
            {
                foreach (ScheduleEntry entry in list)
                    foreach (EntryAiring airing in entry.Airings)
                        sAiringsKey += airing.SageId + ":" + airing.State.ToString() + ";";
                sAiringsKey += "|";
            }
            bool bChanged = (sAiringsKey != m_sLastAiringsKey);
            m_sLastAiringsKey = sAiringsKey;
            return bChanged;
        }

        /// <summary>
        /// The progress is set before the fetch, so a failure inside GetUrlFeed leaves the static
        /// fields naming the page that failed. The result is whatever GetUrlFeed put into the ref
        /// argument, and Update ignores it for the home page.
        /// </summary>
        private byte[] ReadPage(string sUrl, NetworkCredential credentials, enumUpdateProgress eProgress)
        {
            s_eProgress = eProgress;
            s_sProgress = sUrl;
            byte[] bytes = null;
            Utility.GetUrlFeed(ref bytes, sUrl, m_nTimeoutMs, credentials);
            return bytes;
        }

        private XmlDocument ReadXml(string sUrl, NetworkCredential credentials, enumUpdateProgress eProgress)
        {
            byte[] bytes = ReadPage(sUrl, credentials, eProgress);
            XmlDocument doc = new XmlDocument();
            // If the bytes are null, the MemoryStream constructor throws, and malformed XML makes
            // Load throw; either way Update stops before replacing any list.
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                doc.Load(stream);
            }
            return doc;
        }

        /// <summary>
        /// Each show becomes an entry. The airings take their channel numbers from the page's
        /// channel list, and the state given, or keep theirs when none is given.
        /// </summary>
        private static List<ScheduleEntry> ReadEntries(XmlDocument doc, enumSageStates? eState)
        {
            // Maps each channelId attribute to its channelNumber; a repeated id keeps the last
            // number read.
            Dictionary<string, string> channels = new Dictionary<string, string>();
            foreach (XmlNode nodeChannel in doc.SelectNodes("//channel"))
                channels[Utility.GetXmlAttributeAsString(nodeChannel, "channelId")] = Utility.GetXmlAttributeAsString(nodeChannel, "channelNumber");

            List<ScheduleEntry> list = new List<ScheduleEntry>();
            foreach (XmlNode nodeShow in doc.SelectNodes("//show"))
            {
                ScheduleEntry entry = new ScheduleEntry(nodeShow);
                foreach (EntryAiring airing in entry.Airings)
                {
                    string sChannelNum;
                    // An airing whose channel id is not in the page's channel list keeps whatever
                    // ChannelNum ScheduleEntry gave it.
                    if (channels.TryGetValue(airing.ChannelId, out sChannelNum))
                        airing.ChannelNum = sChannelNum;
                    // With a null state, the states ScheduleEntry set from the show node stay, as
                    // they do for the schedule page.
                    if (eState != null)
                        airing.State = eState.Value;
                }
                list.Add(entry);
            }
            return list;
        }
    }
}
