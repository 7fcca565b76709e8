/*
 * Event data exposing a log level, a message and a log type as read-only properties, whose
 * internal fields are filled in by assembly code before the event is raised.
 */
using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  public class OdataLogEventArgs : EventArgs {
    internal String Charset;
    internal int _LogLevel;
		public int LogLevel {
			get {
				return _LogLevel;
			}
		}
    internal String _Message;
		public String Message {
			get {
				return _Message;
			}
		}
    internal String _LogType;
		public String LogType {
			get {
				return _LogType;
			}
		}

    //dummy constructor for delegate
    public OdataLogEventArgs() {
    }
  }
}
