using System;

namespace SageTray
{
    /// <summary>
    /// One row of the schedule popup: the airing it stands for, the texts shown and what a click
    /// on the row does.
    /// </summary>
    class GridEntry
    {
        public enum enumActions
        {
            ShowDetail,
        };

        public GridEntry(string sSageId, DateTime startTime, string sStateText, string sTimeText,
            string sActionText, string sRefText, enumActions eAction)
        {
            SageId = sSageId;
            StartTime = startTime;
            StateText = sStateText;
            TimeText = sTimeText;
            ActionText = sActionText;
            RefText = sRefText;
            Action = eAction;
        }

        public string SageId { get; private set; }
        public DateTime StartTime { get; private set; }
        public string StateText { get; set; }
        public string TimeText { get; private set; }
        public string ActionText { get; private set; }
        public string RefText { get; private set; }
        public enumActions Action { get; private set; }
    }
}
