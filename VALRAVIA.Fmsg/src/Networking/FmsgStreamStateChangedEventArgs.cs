/*
 * Event data for StateChanged, holding the new state and a reason text. The one-argument
 * constructor sets the reason empty; on errors it carries the failure message.
 */
using System;

namespace VALRAVIA.Fmsg.Networking
{
    public class FmsgStreamStateChangedEventArgs : EventArgs
    {
        public FmsgStreamStateChangedEventArgs(FmsgStreamState state, string message)
        {
            State = state;
            Message = message;
        }

        public FmsgStreamStateChangedEventArgs(FmsgStreamState state) : this(state, string.Empty)
        {
        }

        public FmsgStreamState State { get; }

        public string Message { get; }
    }
}
