/*
 * An open container with its item count; kind 1 starts in state 3, others in state 1.
 */
namespace Asn1Codec {
	internal class ScopeFrame {
		public int Kind;
		public int ItemCount;
		public int State = 1;
		public ScopeFrame(int kind) {
			Kind = kind;
			if (kind == 1) {
				State = 3;
			}
		}
	}
}
