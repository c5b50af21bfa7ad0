/*
 * Holds one schedule entry parsed from an XML node: its identifier, title, episode, tuner and a
 * list of EntryAiring objects built from every descendant airing element. Properties report the
 * airing count, whether any airings exist and how many are pending. Null strings read back as
 * empty. The XML constructor picks the title according to the entry identifier and the airings'
 * media types.
 */
using System;
using System.Collections;
using System.Xml;

namespace SageTray
{
    class ScheduleEntry
    {
        public enum enumEntryTypes
        {
            Scheduled,
            Pending,
            Recording,
            Playing,
            Recorded,
        };

        /// <summary>
        /// Every element must be an EntryAiring; the typed foreach in NumAiringsPending casts each
        /// one and would throw on anything else.
        /// </summary>
        private ArrayList m_aAirings = new ArrayList();
        public static string[] c_sMonths = new string[]{ // 12 length with index of 0 = Jan etc.
	        "Jan",
	        "Feb",
	        "Mar",
	        "Apr",
	        "May",
	        "Jun",
	        "Jul",
	        "Aug",
	        "Sep",
	        "Oct",
	        "Nov",
	        "Dec"
        };

        #region Properties
        /// <summary>
        /// This returns the entry's own list, so adding or removing through it changes the entry
        /// and its Count.
        /// </summary>
        public ArrayList Airings
        {
            get { return (ArrayList)m_aAirings; }
        }

        private string m_sEpgId = null;
        public string EpgId
        {
            get {return (m_sEpgId == null) ? "" : m_sEpgId;}
            set { m_sEpgId = value; }
        }

        private string m_sTitle = null;
        public string Title
        {
            get { return (m_sTitle == null) ? "" : m_sTitle;}
            set { m_sTitle = value; }
        }

        private string m_sEpisode = "";
        public string Episode {
          get {return (m_sEpisode == null) ? "" : m_sEpisode;}
          set { m_sEpisode = value; }
        }

        /// <summary>
        /// A value of -1 means no tuner has been assigned; the XML constructor never sets it.
        /// </summary>
        private int m_nTuner = -1;
        public int TunerNumber
        {
            get { return m_nTuner; }
            set { m_nTuner = value; }
        }

        /// <summary>
        /// An entry whose XML had no airing elements, or whose parsing failed before the first
        /// airing was added, reports invalid.
        /// </summary>
        public bool IsValid
        {
            get { return m_aAirings.Count>0; }
        }

        public int Count
        {
            get { return m_aAirings.Count; }
        }

        public int NumAiringsPending
        {
            get
            {
                int nCount = 0;
                foreach (SageTray.EntryAiring ea in m_aAirings)
                    if (ea.State == enumSageStates.Pending)
                        nCount++;
                return nCount;
            }
        }

        public void Clear()
        {
            m_aAirings.Clear();
        }

        #endregion


        public ScheduleEntry()
        {
        }

        public ScheduleEntry( XmlNode node)
        {
            try
            {
                EpgId = Utility.GetXmlAttributeAsString(node, "epgId");
                // The epgId value NoShow marks a timed recording, so a fixed title is used instead
                // of the title element.
                if (EpgId == "NoShow")
                {
                    Title = "Timed Record";
                }
                else
                {
                    Title = Utility.GetXmlElementAsString(node, "descendant::title");
                }
                Episode = Utility.GetXmlElementAsString(node, "descendant::episode");
                
                XmlNodeList listAirings = node.SelectNodes("descendant::airing");
                // Titles set inside the loop override the one above, and the last Music or
                // ImportedVideo airing wins; airings of Music then ImportedVideo leave Title as
                // Video.
                foreach (XmlNode nodeAiring in listAirings)
                {
                    EntryAiring airing = new EntryAiring(nodeAiring);
                    m_aAirings.Add(airing);
                    if (airing.MediaType == "Music")
                    {
                        //music does not carry a title so assign a tempory one here (later might be assigned the artist)
                        Title = Utility.GetXmlElementAsString(node, "descendant::person");
                    }
                    if (airing.MediaType == "ImportedVideo")
                    {
                        Title = "Video";
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception stops parsing but is not rethrown, so the entry keeps whatever
                // fields and airings were set before the failure.
                string sMessage = e.Message;
            }
        }
    } //end class ScheduleEntry
}
