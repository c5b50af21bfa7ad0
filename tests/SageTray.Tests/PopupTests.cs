using System;
using System.Collections.Generic;
using System.Xml;
using Xunit;

namespace SageTray.Tests
{
    public class PopupTests : FormMainTestBase
    {
        [Fact]
        public void Popup_rows_come_in_start_order_then_recorded_newest_first()
        {
            using (TestWebServer server = new TestWebServer())
            {
                server.ServeSchedule(
                    new[] { new object[] { 1, "Old Film", "", 1, -60, 90 } },
                    new[] { new object[] { 2, "Late Movie", "", 2, -5, 120 } },
                    new[] { new object[] { 4, "Quiz", "Final", 2, 3000, 30 }, new object[] { 3, "Evening News", "Weather", 1, 30, 60 } },
                    new[] { new object[] { 5, "Cooking", "Bread", 2, -3000, 60 }, new object[] { 6, "Morning Show", "Pilot", 1, -300, 30 } });
                SageTrayData data = DataFor(server);
                data.MaxRecordedRows = 1;
                FormMain form = CreateForm(data);
                ((WebSchedule)Members.Get(typeof(FormMain), "s_schedule")).Update(false, false, "", "", 90);

                Members.Call(form, "UpdatePopupData");
                List<GridEntry> rows = (List<GridEntry>)Members.Get(typeof(FormMain), "s_listGridEntries");
                Assert.Equal(new[] { "1", "2", "3", "4", "6" }, rows.ConvertAll(r => r.SageId).ToArray());
                Assert.Equal(new[] { ">", "#1", "+", "", "-" }, rows.ConvertAll(r => r.StateText).ToArray());
                Assert.Equal("Ch 11", rows[1].ActionText);
                Assert.Equal("Evening News - \"Weather\"  ", rows[2].RefText);
                Assert.StartsWith("[Now Playing, 90 mins]", rows[0].TimeText);

                // the popup shows them, and keeps its own copy once FormMain clears its list
                Members.Call(form, "ShowPopup", "Recording Schedule:", false);
                Assert.Empty(rows);
                FormGridPopup popup = (FormGridPopup)Members.Get(form, "m_formPopup");
                Assert.True(popup.Visible);
                Assert.Equal(5, ((List<GridEntry>)Members.Get(popup, "m_entries")).Count);

                // after its duration it fades out, and the next change shows the same popup again
                for (int i = 0; i < 200 && popup.Visible; i++)
                    Members.Call(popup, "timerFade_Tick", null, EventArgs.Empty);
                Assert.False(popup.Visible);
                ((WebSchedule)Members.Get(typeof(FormMain), "s_schedule")).Update(false, false, "", "", 90);
                Members.Call(form, "ShowPopup", "Recording Schedule:", false);
                Assert.Same(popup, Members.Get(form, "m_formPopup"));
                Assert.True(popup.Visible);

                // a popup the user closed gives way to a new one
                popup.Close();
                ((WebSchedule)Members.Get(typeof(FormMain), "s_schedule")).Update(false, false, "", "", 90);
                Members.Call(form, "ShowPopup", "Recording Schedule:", false);
                Assert.True(((FormGridPopup)Members.Get(form, "m_formPopup")).Visible);
            }
        }

        static ScheduleEntry Entry(string sEpisode, DateTime start, int nDurationSecs, DateTime mediaStart, int nMediaSecs)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(string.Format("<show epgId=\"EP1\"><title>Quiz</title><episode>{0}</episode><airing channelId=\"1\" duration=\"{1}\" sageDbId=\"9\" startTime=\"{2}\"><mediafile type=\"TV\" duration=\"{3}\" startTime=\"{4}\"/></airing></show>",
                sEpisode, nDurationSecs, XmlConvert.ToString(start, XmlDateTimeSerializationMode.Local), nMediaSecs, XmlConvert.ToString(mediaStart, XmlDateTimeSerializationMode.Local)));
            ScheduleEntry entry = new ScheduleEntry(doc.DocumentElement);
            ((EntryAiring)entry.Airings[0]).ChannelNum = "7";
            ((EntryAiring)entry.Airings[0]).UpdateState(90);
            return entry;
        }

        [Fact]
        public void Row_texts_follow_the_day_the_media_times_and_the_options()
        {
            SageTrayData data = new SageTrayData();
            FormMain form = CreateForm(data);
            DateTime now = DateTime.Now;

            DateTime later = now.Date.AddHours(23).AddMinutes(59) > now.AddMinutes(1) ? now.AddMinutes(1) : now.AddDays(2);
            GridEntry row = (GridEntry)Members.Call(form, "ConvertEntryAiringToGridEntry", Entry("Final", later, 1800, later, 0), 0);
            string sDay = (later.Date == now.Date) ? "Today" : later.DayOfWeek.ToString();
            Assert.Equal("[" + sDay + ", " + later.ToShortTimeString() + " - " + later.AddSeconds(1800).ToShortTimeString() + "]", row.TimeText);
            Assert.Equal("Ch 7", row.ActionText);
            Assert.Equal("Quiz - \"Final\"  ", row.RefText);

            DateTime nextWeek = now.AddDays(6);
            row = (GridEntry)Members.Call(form, "ConvertEntryAiringToGridEntry", Entry("", nextWeek, 1800, nextWeek, 0), 0);
            Assert.StartsWith("[" + nextWeek.DayOfWeek + ", ", row.TimeText);
            Assert.Equal("Quiz", row.RefText);

            DateTime farOff = now.AddDays(20);
            row = (GridEntry)Members.Call(form, "ConvertEntryAiringToGridEntry", Entry("", farOff, 1800, farOff, 0), 0);
            Assert.StartsWith("[" + ScheduleEntry.c_sMonths[farOff.Month - 1] + " " + farOff.Day + ", ", row.TimeText);

            // a recorded airing shows the times of its media file
            DateTime aired = now.AddDays(-3);
            ScheduleEntry recorded = Entry("Final", aired, 3600, aired.AddMinutes(10), 600);
            ((EntryAiring)recorded.Airings[0]).State = enumSageStates.Recorded;
            data.IncludeChannel = false;
            data.IncludeEpisode = false;
            data.IncludeEndTime = false;
            row = (GridEntry)Members.Call(form, "ConvertEntryAiringToGridEntry", recorded, 0);
            Assert.Equal("-", row.StateText);
            Assert.Equal("[" + ScheduleEntry.c_sMonths[aired.Month - 1] + " " + aired.Day + ", " + aired.AddMinutes(10).ToShortTimeString() + "]", row.TimeText);
            Assert.Equal(aired.AddMinutes(20), ((EntryAiring)recorded.Airings[0]).StopTime, TimeSpan.FromSeconds(1));
            Assert.Equal("", row.ActionText);
            Assert.Equal("Quiz  ", row.RefText);
        }
    }
}
