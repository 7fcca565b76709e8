/*
 * Carries an error code and a description as public read-only properties, and only code in the
 * same assembly can set their internal backing fields.
 */
using System;
using System.ComponentModel;
using Asn1Codec;

namespace nsoftware.BribeNex {
  public class OdataAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
		public int ErrorCode {
			get {
				return _ErrorCode;
			}
		}
    internal String _Description;
		public String Description {
			get {
				return _Description;
			}
		}

    //dummy constructor for delegate
    public OdataAsyncCompletedEventArgs() {
    }
  }
}
