/*
 * A stack of ScopeFrame objects, with the top kept in current. State reads and writes go to the
 * top frame, or to rootState when no frame is open. Closing the last frame sets rootState to 4, so
 * a finished document is no longer at root until Reset.
 */
namespace Asn1Codec {
	internal class ScopeTracker {
		private ScopeFrame current;
		private Support.ObjectList frames = new Support.ObjectList();
		private int rootState;
		public void PushScope(int kind) {
			// Kinds other than 0 and 1 are ignored.
			if (kind == 0 || kind == 1) {
				frames.Add(new ScopeFrame(kind));
				current = (ScopeFrame)frames.GetItem(frames.GetCount() - 1);
			}
		}
		public void PopScope() {
			if (frames.GetCount() > 0) {
				frames.RemoveAt(frames.GetCount() - 1);
				current = frames.GetCount() > 0 ? (ScopeFrame)frames.GetItem(frames.GetCount() - 1) : null;
				if (current == null) {
					rootState = 4;
				}
			}
		}
		/// <summary>
		/// Requires an open scope; with none, current is null.
		/// </summary>
		public void IncrementCount() {
			current.ItemCount++;
		}
		public int GetItemCount() {
			return current.ItemCount;
		}
		public int GetScopeDepth() {
			return frames.GetCount();
		}
		public bool HasScope() {
			return current != null;
		}
		public bool IsAtRoot() {
			return current == null && frames.GetCount() == 0 && rootState == 0;
		}
		public void Reset() {
			frames.Clear();
			current = null;
			rootState = 0;
		}
		public int GetState() {
			if (current == null) {
				return rootState;
			}
			return current.State;
		}
		public void SetState(int state) {
			if (current != null) {
				current.State = state;
				return;
			}
			rootState = state;
		}
	}
}
