/*
 * Builds and runs a modal dialog from a MsgBoxExtOptions. The private constructor lays out an
 * optional system icon, the text and one button per result, and makes the first button the Enter
 * default. When AutoCloseSecs is positive, it also starts a timer that closes the box with that
 * first button's result. Show is the only way in: it constructs the form, blocks in ShowDialog,
 * disposes the timer and wraps the dialog result with the caller's reference in a
 * MsgBoxResultEventArgs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SageTray
{
    /// <summary>
    /// What a MsgBoxExt shows: the text, caption and buttons of a message box, the reference
    /// handed back with its result, the seconds after which it closes by itself (0: never) and
    /// whether it stays on top.
    /// </summary>
    class MsgBoxExtOptions
    {
        /// <summary>
        /// Values are stored as given and nothing is checked here, so a negative AutoCloseSecs acts
        /// like 0 in MsgBoxExt.
        /// </summary>
        public MsgBoxExtOptions(string sText, string sCaption, MsgBoxResultReferences eResultReference,
            MessageBoxButtons eButtons, MessageBoxIcon eIcon, int nAutoCloseSecs, bool bOnTop)
        {
            Text = sText;
            Caption = sCaption;
            ResultReference = eResultReference;
            Buttons = eButtons;
            Icon = eIcon;
            AutoCloseSecs = nAutoCloseSecs;
            OnTop = bOnTop;
        }

        public string Text { get; private set; }
        public string Caption { get; private set; }
        public MsgBoxResultReferences ResultReference { get; private set; }
        public MessageBoxButtons Buttons { get; private set; }
        public MessageBoxIcon Icon { get; private set; }
        public int AutoCloseSecs { get; private set; }
        public bool OnTop { get; private set; }
    }

    /// <summary>
    /// A modal message box that can close itself after a while and stay on top; on a timeout the
    /// first button is the result.
    /// </summary>
    class MsgBoxExt : Form
    {
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the dialog's UI thread; it is only started
        /// when auto-close is asked for.
        /// </summary>
        private Timer m_timerAutoClose = new Timer();

        private MsgBoxExt(MsgBoxExtOptions options)
        {
            Text = options.Caption;
            TopMost = options.OnTop;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // Two-column grid: cell (0,0) holds the icon, (1,0) the text and (1,1) the buttons;
            // with no icon the first column stays empty.
            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.ColumnCount = 2;
            table.Padding = new Padding(10);
            Icon icon = GetSystemIcon(options.Icon);
            if (icon != null)
            {
                PictureBox picture = new PictureBox();
                picture.Image = icon.ToBitmap();
                picture.SizeMode = PictureBoxSizeMode.AutoSize;
                table.Controls.Add(picture, 0, 0);
            }
            Label label = new Label();
            label.Text = options.Text;
            label.AutoSize = true;
            // A maximum width of 500 with height 0 wraps long text at 500 pixels while letting the
            // label grow downward without limit.
            label.MaximumSize = new Size(500, 0);
            label.Margin = new Padding(10);
            table.Controls.Add(label, 1, 0);

            FlowLayoutPanel panelButtons = new FlowLayoutPanel();
            panelButtons.AutoSize = true;
            panelButtons.Anchor = AnchorStyles.Right;
            foreach (DialogResult eResult in GetButtonResults(options.Buttons))
            {
                Button button = new Button();
                // The caption is the enum name, so DialogResult.Yes shows as "Yes"; setting the
                // button's DialogResult makes a click close the modal form with that value.
                button.Text = eResult.ToString();
                button.DialogResult = eResult;
                panelButtons.Controls.Add(button);
                // Only the first button becomes AcceptButton, so both Enter and the timeout pick
                // it: OK in OKCancel, Abort in AbortRetryIgnore, Yes in YesNo.
                if (AcceptButton == null)
                    AcceptButton = button;
            }
            table.Controls.Add(panelButtons, 1, 1);
            Controls.Add(table);

            if (options.AutoCloseSecs > 0)
            {
                // Seconds become milliseconds, so 30 gives an interval of 30000.
                m_timerAutoClose.Interval = options.AutoCloseSecs * 1000;
                m_timerAutoClose.Tick += delegate(object sender, EventArgs e)
                {
                    // Stopped first so it cannot tick again; assigning DialogResult on a modal
                    // form then ends ShowDialog.
                    m_timerAutoClose.Stop();
                    DialogResult = ((Button)AcceptButton).DialogResult;
                };
                m_timerAutoClose.Start();
            }
        }

        /// <summary>
        /// Maps the button set to results in display order; OK and any value not listed fall to the
        /// single OK button.
        /// </summary>
        private static DialogResult[] GetButtonResults(MessageBoxButtons eButtons)
        {
            switch (eButtons)
            {
                case MessageBoxButtons.OKCancel:
                    return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    return new DialogResult[] { DialogResult.OK };
            }
        }

        /// <summary>
        /// The MessageBoxIcon aliases share these values (Asterisk with Information, Hand and Stop
        /// with Error, Exclamation with Warning), so they map too; None gives null and no picture.
        /// </summary>
        private static Icon GetSystemIcon(MessageBoxIcon eIcon)
        {
            switch (eIcon)
            {
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shows the box modally; the result carries the options' reference and the button that
        /// closed it.
        /// </summary>
        public static MsgBoxResultEventArgs Show(MsgBoxExtOptions options)
        {
            using (MsgBoxExt box = new MsgBoxExt(options))
            {
                // Closing by the title bar's close box returns Cancel even when no Cancel button
                // is shown.
                DialogResult eResult = box.ShowDialog();
                box.m_timerAutoClose.Dispose();
                return new MsgBoxResultEventArgs(options.ResultReference, eResult);
            }
        }
    }
}
