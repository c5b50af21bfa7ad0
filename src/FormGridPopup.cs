/*
 * Shows a list of schedule entries in a small borderless window placed at the bottom right of the
 * primary screen's working area, then fades it out and hides it with a 100 ms timer. The caller
 * fills the rows with PopulateData, optionally sets FontSize and HideChannelColumn, and then calls
 * ShowPopup, which sizes the window from the rows and starts the countdown. Each timer tick first
 * counts down the display time, then lowers Opacity step by step, and finally hides the form;
 * RequestFadePause and RequestFadeResume hold and release that sequence. A row click looks up the
 * matching copied entry by row index and, for a detail action, asks FormMain to open a web page
 * chosen from the entry's state text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace SageTray
{
    /// <summary>
    /// The schedule popup: a borderless window at the bottom right of the screen with a title and
    /// one row per grid entry. It fades out and hides itself after its duration; a click on a row
    /// does that row's action.
    /// </summary>
    class FormGridPopup : Form
    {
        private const int c_nFadeTickMs = 100;
        private const double c_dFadeStep = 0.05;
        /// <summary>
        /// Zero-based index of the third column, which holds each entry's ActionText.
        /// </summary>
        private const int c_nChannelColumn = 2;

        private FormMain m_formMain;
        private Label m_labelTitle = new Label();
        private DataGridView m_grid = new DataGridView();
        private Timer m_timerFade = new Timer();
        /// <summary>
        /// Kept in the same order as the grid rows, so a clicked row index is also an index into
        /// this list.
        /// </summary>
        private List<GridEntry> m_entries;
        /// <summary>
        /// Configured starting opacity, from 0.0 to 1.0; a pause restores it.
        /// </summary>
        private double m_dOpacity = 1.0;
        /// <summary>
        /// Ticks left before fading starts; 5 seconds give 5 * 1000 / 100 = 50 ticks.
        /// </summary>
        private int m_nDisplayTicksLeft;
        private bool m_bFadePaused = false;
        private int m_nFontSize = 8;

        public FormGridPopup(FormMain formMain)
        {
            m_formMain = formMain;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;

            m_labelTitle.Dock = DockStyle.Top;
            m_labelTitle.AutoSize = true;
            m_labelTitle.Padding = new Padding(3);

            m_grid.Dock = DockStyle.Fill;
            m_grid.ReadOnly = true;
            m_grid.AllowUserToAddRows = false;
            m_grid.AllowUserToDeleteRows = false;
            m_grid.AllowUserToResizeRows = false;
            m_grid.RowHeadersVisible = false;
            m_grid.ColumnHeadersVisible = false;
            m_grid.BorderStyle = BorderStyle.None;
            m_grid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            m_grid.BackgroundColor = SystemColors.Info;
            m_grid.DefaultCellStyle.BackColor = SystemColors.Info;
            m_grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_grid.ColumnCount = 4;
            m_grid.CellClick += new DataGridViewCellEventHandler(grid_CellClick);

            // The Fill grid is added before the Top-docked title so the title claims its strip
            // first and the grid fills only the space left below it.
            Controls.Add(m_grid);
            Controls.Add(m_labelTitle);

            m_timerFade.Interval = c_nFadeTickMs;
            m_timerFade.Tick += new EventHandler(timerFade_Tick);
        }

        /// <summary>
        /// Lets the popup appear without taking focus from the window the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Set before the rows are added, which take the font they are added with.
        /// </summary>
        public int FontSize
        {
            get { return m_nFontSize; }
            set
            {
                m_nFontSize = value;
                Font = new Font(Font.FontFamily, m_nFontSize);
                m_grid.RowsDefaultCellStyle.Font = Font;
                // Rows already in the grid keep their old height; only rows added afterwards use
                // this template.
                m_grid.RowTemplate.Height = Font.Height + 4;
            }
        }

        /// <summary>
        /// The entries are copied, as the caller clears its list once the popup is shown.
        /// </summary>
        public void PopulateData(ReadOnlyCollection<GridEntry> entries)
        {
            m_entries = new List<GridEntry>(entries);
            m_grid.Rows.Clear();
            foreach (GridEntry entry in entries)
            {
                m_grid.Rows.Add(entry.StateText, entry.TimeText, entry.ActionText, entry.RefText);
            }
        }

        public void HideChannelColumn(bool bHide)
        {
            m_grid.Columns[c_nChannelColumn].Visible = !bHide;
        }

        /// <summary>
        /// Shows at most nMaxRows rows at once (0: all), xMargin and yMargin pixels in from the
        /// bottom right of the working area, and fades out after nDurationSecs.
        /// </summary>
        public void ShowPopup(string sTitle, int nMaxRows, int nDurationSecs, int nOpacityPercent,
            int nXmargin, int nYmargin, bool bOnTop)
        {
            m_labelTitle.Text = sTitle;
            m_grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // 0 or a limit above the row count shows every row; for example, a limit of 5 with 3
            // rows shows 3.
            int nRowsShown = (nMaxRows == 0 || nMaxRows > m_grid.Rows.Count) ? m_grid.Rows.Count : nMaxRows;
            int nRowHeight = (m_grid.Rows.Count > 0) ? m_grid.Rows[0].Height : 0;
            int nWidth = m_labelTitle.PreferredWidth;
            // Reserves room for a vertical scroll bar, which appears when fewer rows are shown
            // than exist.
            int nColumnsWidth = SystemInformation.VerticalScrollBarWidth;
            foreach (DataGridViewColumn column in m_grid.Columns)
            {
                if (column.Visible)
                    nColumnsWidth += column.Width;
            }
            nWidth = Math.Min(Math.Max(nWidth, nColumnsWidth), area.Width);
            // For example, a 20 px title and 3 rows of 17 px give 20 + 51 + 2 = 73 px, capped at
            // the working area height.
            int nHeight = Math.Min(m_labelTitle.PreferredHeight + nRowsShown * nRowHeight + 2, area.Height);
            Bounds = new Rectangle(area.Right - nWidth - nXmargin, area.Bottom - nHeight - nYmargin, nWidth, nHeight);

            m_dOpacity = nOpacityPercent / 100.0;
            Opacity = m_dOpacity;
            TopMost = bOnTop;
            m_nDisplayTicksLeft = nDurationSecs * 1000 / c_nFadeTickMs;
            m_bFadePaused = false;
            Show();
            // Clears any selected row so none looks highlighted when the popup opens.
            m_grid.ClearSelection();
            m_timerFade.Start();
        }

        public void RequestHide()
        {
            m_timerFade.Stop();
            Hide();
        }

        /// <summary>
        /// Holds the fade and brings the popup back to its full opacity.
        /// </summary>
        public void RequestFadePause()
        {
            m_bFadePaused = true;
            // Resets opacity to the configured value in case fading had already begun; the
            // countdown stays where it was.
            Opacity = m_dOpacity;
        }

        public void RequestFadeResume()
        {
            m_bFadePaused = false;
        }

        private void timerFade_Tick(object sender, EventArgs e)
        {
            if (m_bFadePaused)
            {
                return;
            }
            if (m_nDisplayTicksLeft > 0)
            {
                m_nDisplayTicksLeft--;
            }
            else if (Opacity > c_dFadeStep)
            {
                // For example, from 0.8 the opacity takes about 15 ticks (about 1.5 seconds) to
                // reach 0.05, then the next tick hides the form.
                Opacity -= c_dFadeStep;
            }
            else
            {
                // Hidden, not disposed: FormMain shows the same popup again on the next change.
                RequestHide();
            }
        }

        private void grid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 comes from a header click, and an index past the list is ignored.
            if (e.RowIndex < 0 || m_entries == null || e.RowIndex >= m_entries.Count)
            {
                return;
            }
            GridEntry entry = m_entries[e.RowIndex];
            if (entry.Action == GridEntry.enumActions.ShowDetail)
            {
                enumWebDetailOptions eOption = enumWebDetailOptions.Scheduled;
                // The exact state text ">" selects Playing, a leading "#" or a lone "-" selects
                // Recording, and anything else stays Scheduled.
                if (entry.StateText == ">")
                    eOption = enumWebDetailOptions.Playing;
                else if (entry.StateText.StartsWith("#") || entry.StateText == "-")
                    eOption = enumWebDetailOptions.Recording;
                m_formMain.OpenSageWebPageDetails(eOption, entry.SageId);
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // The fade timer is created directly rather than through a components container,
                // so it is disposed here.
                m_timerFade.Dispose();
            }
            base.Dispose(bDisposing);
        }
    }
}
