/*
 * Enqueue stores segment and address pairs and marks them pending. FlushPending, under the shared
 * lock, passes each pair in order to the client's HandleRedirect and clears both lists. It then
 * wakes threads waiting on that lock object.
 */
using ipworks;
using Support;
using System;

namespace Asn1Codec {

	internal class PendingPairQueue {

		private const int StateIdle = 0;
		private const int StatePending = 1;

		private OAuthClient _client;
		private object _sync;

		private int _state;
		private ObjectList _segments = new ObjectList();
		private ObjectList _addresses = new ObjectList();

		internal PendingPairQueue(OAuthClient host, object sync) {
			_client = host;
			_sync = sync;
		}

		internal void FlushPending() {
			lock (_sync) {
				int pendingStatus;
				pendingStatus = _state;
				// The state is reset before dispatching, so IsIdle already reports idle while the
				// HandleRedirect calls run.
				_state = StateIdle;

				if (pendingStatus == StatePending) {
					// Enqueue always adds to both lists together, so index i pairs the i-th
					// segment with the i-th address.
					for (int i = 0; i < _addresses.Count(); i++) {
						_client.HandleRedirect(_segments.GetItem(i).ToString(), _addresses.GetItem(i).ToString());
					}

					_addresses.Clear();
					_segments.Clear();
				}
				
				// reset the pending event sync
				SystemUtil.PulseAll(_sync);
			}
		}

		internal bool IsIdle() {
			return (_state == StateIdle);
		}

		internal void Enqueue(string sDataSegment, string sDataAddress) {
			_state = StatePending;
			_segments.Add(sDataSegment);
			_addresses.Add(sDataAddress);
		}
	}
}
