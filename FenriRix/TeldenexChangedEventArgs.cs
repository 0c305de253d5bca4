using System;

namespace FenriRix
{
    /// <summary>
    /// The handler for Teldenex.OnTeldenexChanged.
    /// </summary>
    /// <param name="sender">The Teldenex whose state changed.</param>
    /// <param name="e">Carries the device's current state.</param>
    public delegate void TeldenexChangedEventHandler(object sender, TeldenexChangedEventArgs e);

    /// <summary>
    /// Event data for a change of the Teldenex device's state.
    /// </summary>
    public class TeldenexChangedEventArgs : EventArgs
    {
        private TeldenexState mTeldenexState;

        /// <summary>
        /// Creates the event data for the given state.
        /// </summary>
        /// <param name="state">The device's state.</param>
        public TeldenexChangedEventArgs(TeldenexState state)
        {
            mTeldenexState = state;
        }

        /// <summary>
        /// The device's state when the event was fired.
        /// </summary>
        public TeldenexState TeldenexState
        {
            get { return mTeldenexState; }
        }
    }
}
