/*
 * Exception for stimulus composition errors that also carries a source string, such as a group
 * path.
 */
using System;

namespace Stimuli.Exceptions {
    public class StimulusCompositionException : Exception {
        public string source;

        public StimulusCompositionException(string message, string source) : base(message) {
            this.source = source;
        }
    }
}
