namespace MoneroCustomWallet
{
    // ------------------------------------------------------------------
    //  MsgBoxResult  —  what the user chose
    // ------------------------------------------------------------------
    public enum MsgBoxResult { OK, Yes, No, Cancel }

    // ------------------------------------------------------------------
    //  MsgBoxIcon  —  kind of message
    // ------------------------------------------------------------------
    public enum MsgBoxIcon
    {
        /// <summary>
        /// Each value picks one of the dialog styles: informational, warning, error, question or
        /// security.
        /// </summary>
        Info,
        Warning,
        Error,
        Question,
        /// <summary>
        /// Security is a style of its own, separate from Warning and Error.
        /// </summary>
        Security
    }

    // ------------------------------------------------------------------
    //  MsgBoxButtons  —  what buttons to show
    // ------------------------------------------------------------------
    public enum MsgBoxButtons
    {
        OK,        // single OK button
        YesNo,     // Yes + No
        OKCancel   // OK + Cancel
    }
}
