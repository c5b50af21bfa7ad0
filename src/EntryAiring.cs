/*
 * Builds one airing record from an XML element's attributes and its first mediafile descendant,
 * then classifies it against the local clock into an enumSageStates value. The constructor fills
 * the properties through the Utility attribute helpers and derives StopTime from StartTime plus
 * Duration seconds. Any exception while parsing is swallowed, so the properties assigned before
 * the failure stay set. The state stays Error until UpdateState is called, and each call
 * recomputes it.
 */
using System;
using System.Xml;

namespace SageTray
{
  class EntryAiring
  {
    /// <summary>
    /// Starts as Error, so an entry reports Error until UpdateState first runs.
    /// </summary>
    enumSageStates m_eState = enumSageStates.Error;
    public enumSageStates State
    {
      get { return m_eState; } set { m_eState = value; }
    }

    string m_sChannelId;
    /// <summary>
    /// The getter maps a null field to an empty string, so readers never get null; FavoriteId and
    /// SageId follow the same rule.
    /// </summary>
    public string ChannelId
    {
      get
      { return m_sChannelId != null ? m_sChannelId : ""; }
      set { m_sChannelId = value; }
    }

    string m_sChannelNum;
    public string ChannelNum
    {
      get { return m_sChannelNum != null ? m_sChannelNum : ""; }
      set { m_sChannelNum = value; }
    }

    string m_sFavoriteId;
    public string FavoriteId
    {
      get
      { return m_sFavoriteId != null ? m_sFavoriteId : ""; }
      set { m_sFavoriteId = value; }
    }

    string m_sSageId;
    public string SageId
    {
      get
      { return m_sSageId != null ? m_sSageId : ""; }
      set { m_sSageId = value; }
    }

    System.DateTime m_timeStart;
    public System.DateTime StartTime
    {
      get { return m_timeStart; }
      set { m_timeStart = value; }
    }

    System.DateTime m_timeStop;
    public System.DateTime StopTime
    {
      get { return m_timeStop; }
      set { m_timeStop = value; }
    }

    int m_nDuration;
    public int Duration
    {
      get { return m_nDuration; }
      set { m_nDuration = value; }
    }

    string m_sMediaType;
    public string MediaType
    {
      get { return m_sMediaType; }
      set { m_sMediaType = value; }
    }

    int m_nMediaDuration;
    public int MediaDuration
    {
      get { return m_nMediaDuration; }
      set { m_nMediaDuration = value; }
    }

    System.DateTime m_timeMediaStart;
    public System.DateTime MediaStartTime
    {
      get { return m_timeMediaStart; }
      set { m_timeMediaStart = value; }
    }

    /// <summary>
    /// Holds only once StartTime differs from DateTime.MinValue, which is the default of an
    /// unassigned DateTime field.
    /// </summary>
    public bool IsValid
    {
      get { return m_timeStart != System.DateTime.MinValue; }
    }

    public EntryAiring(System.Xml.XmlNode node)
    {
      try
      {
        ChannelId = Utility.GetXmlAttributeAsString(node, "channelId");
        Duration = Utility.GetXmlAttributeAsInt(node, "duration");
        FavoriteId = Utility.GetXmlAttributeAsString(node, "favoriteId");
        SageId = Utility.GetXmlAttributeAsString(node, "sageDbId");
        StartTime = Utility.GetXmlAttributeAsDateTime(node, "startTime");

        // The descendant axis finds a mediafile element at any depth and takes the first in
        // document order; if there is none, the media properties keep their defaults.
        XmlNode nodeMedia = node.SelectSingleNode("descendant::mediafile");
        if (nodeMedia != null)
        {
          MediaType = Utility.GetXmlAttributeAsString(nodeMedia, "type");
          MediaDuration = Utility.GetXmlAttributeAsInt(nodeMedia, "duration");
          MediaStartTime = Utility.GetXmlAttributeAsDateTime(nodeMedia, "startTime");
        }

        // Duration is taken as seconds, so a start of 20:00 with duration 1800 gives a stop of
        // 20:30.
        StopTime = StartTime.AddSeconds(Duration);
      }
      catch (System.Exception ex)
      {
        string s = ex.Message;
      }
    }

    /// <summary>
    /// Each call overwrites the state from the start and stop times alone, so Playing and Recorded
    /// are never set here.
    /// </summary>
    public void UpdateState(int nWarningMinutes)
    {
      System.DateTime now = System.DateTime.Now;
      // Positive while the start lies ahead; with a start of 20:10 at 20:00, a warning of 15
      // minutes gives Pending, while a warning of 5 gives Idle.
      System.TimeSpan deltaTime = m_timeStart - now;

      // Between the start and stop times the state is Recording; after StopTime it is Idle.
      if (!IsValid)
        State = enumSageStates.Error;
      else if (now >= m_timeStop)
        State = enumSageStates.Idle;
      else if (deltaTime.TotalMinutes <= 0)
        State = enumSageStates.Recording;
      else if (deltaTime.TotalMinutes <= nWarningMinutes)
        State = enumSageStates.Pending;
      else
        State = enumSageStates.Idle;
    } // UpdateState()


  } // EntryAiring

} // namespace SageTray
