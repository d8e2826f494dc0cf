using System;

namespace net.sf.loconetovertcp {
    /// <summary>
    /// The kinds of line a LoconetOverTcp server sends, one for each token.
    /// </summary>
    [Flags]
    public enum MessageType {
        VERSION = 1,
        RECEIVE = 2,
        SENT = 4
    } // enum MessageType
} // namespace
