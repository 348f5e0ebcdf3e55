// Replacement for the maker's tools library (BGC.Study): outcome of loading or stepping a protocol.
namespace BGC.Study
{
    public enum ProtocolStatus
    {
        /// <summary>No protocol is loaded: the protocol set file is missing or unreadable.</summary>
        Uninitialized,
        /// <summary>The set holds no protocol of the key, or the protocol refers to what the set lacks.</summary>
        InvalidProtocol,
        /// <summary>The element number is past the end of the current session.</summary>
        SessionElementLimitExceeded,
        Normal,
        /// <summary>Every session of the protocol is done.</summary>
        Finished,
        /// <summary>The current session ran out of elements; the position moved to the next session.</summary>
        SessionElementFinished
    }
}
