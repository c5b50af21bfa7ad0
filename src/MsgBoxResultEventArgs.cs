/*
 * Carries the outcome of a message box to event handlers: a reference value that identifies which
 * prompt was answered and the button the user pressed, both fixed at construction and read-only
 * afterward.
 */
using System;
using System.Windows.Forms;

namespace SageTray
{
    #region Message Box Event Args
    public class MsgBoxResultEventArgs : EventArgs
    {
        private MsgBoxResultReferences _resultReference;
        private DialogResult _resultButton;

        public MsgBoxResultEventArgs(MsgBoxResultReferences resultReference, DialogResult resultButton)
        {
            _resultReference = resultReference;
            _resultButton = resultButton;
        }

        public MsgBoxResultReferences resultReference
        {
            get { return _resultReference; }
        }

        public DialogResult resultButton
        {
            get { return _resultButton; }
        }
    }
    #endregion
}
