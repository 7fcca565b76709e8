/*
 * Holds XML-style names and namespace bindings, and turns spans of a StringBuilder into shared
 * strings. QualifiedName keeps a local name, prefix and namespace, and SetPrefix rebuilds the
 * combined qualifiedName from the first two. NamespaceScopeStack keeps one declaration list per
 * nested scope, but creates a list only when a declaration actually arrives. StringAtomizer stores
 * strings in a chained hash table, so equal spans return the same string instance.
 */
using System;
using System.Collections.Generic;
using Asn1Codec;

namespace Asn1Codec {
	/* Internal Constructs */
	internal class QualifiedName {
		public string localName;
		public string prefix;
		public string namespaceUri;
		public string qualifiedName;

		public QualifiedName() {
			localName = "";
			prefix = "";
			namespaceUri = "";
			qualifiedName = "";
		}

		public QualifiedName(string suri) {
			localName = suri;
			prefix = "";
			namespaceUri = "";
			qualifiedName = suri;
		}

		/// <summary>
		/// qualifiedName is derived by SetPrefix, so prefix "a" and local name "b" give "a:b".
		/// </summary>
		public QualifiedName(string sprefix, string suri, string sbaseuri) {
			localName = suri;
			namespaceUri = sbaseuri;

			SetPrefix(sprefix);
		}

		public QualifiedName(string sprefix, string suri, string sbaseuri, string qname) {
			localName = suri;
			prefix = sprefix;
			namespaceUri = sbaseuri;
			qualifiedName = qname;
		}

		public QualifiedName(QualifiedName earg) {
			localName = earg.localName;
			prefix = earg.prefix;
			namespaceUri = earg.namespaceUri;
			qualifiedName = earg.qualifiedName;
		}

		/// <summary>
		/// Joins namespace and local name with one slash, for example "urn:x" and "y" give
		/// "urn:x/y", "urn:x/" and "y" give "urn:x/y", and an empty namespace gives just "y".
		/// </summary>
		public string GetFullPath() {
			string ssuri = localName;
			if (namespaceUri.Length > 0 && !namespaceUri.EndsWith("/", StringComparison.Ordinal))
				ssuri = "/" + ssuri;

			ssuri = namespaceUri + ssuri;

			return ssuri;
		}

		public void SetPrefix(string sprefix) {
			prefix = sprefix;
			if (prefix.Length > 0)
				qualifiedName = prefix + ":" + localName;
			else
				qualifiedName = localName;
		}

		/// <summary>
		/// SetPrefix is called again so that qualifiedName reflects the new local name.
		/// </summary>
		public void SetLocalName(string suri) {
			localName = suri;
			SetPrefix(prefix);
		}

		/// <summary>
		/// A case-insensitive match on any one of the prefixed name, the bare local name or the
		/// full path is enough.
		/// </summary>
		public bool MatchesName(string sns) {
			return (CodecUtilities.EqualsIgnoreCase(qualifiedName, sns) || CodecUtilities.EqualsIgnoreCase(localName, sns) || CodecUtilities.EqualsIgnoreCase(sns, GetFullPath()));
		}
	}

	/* Manages namespace declaration scopes */
	internal class NamespaceScopeStack {
		private List<NamespaceNode> currentScope;
		/// <summary>
		/// Counts pushes that have not yet received a list in scopes.
		/// </summary>
		private int pendingScopes;
		private List<List<NamespaceNode>> scopes = new List<List<NamespaceNode>>();

		/* Get the latest declaration set */
		public List<NamespaceNode> GetCurrentScope() {
			return currentScope;
		}

		/* Clear the namespace declaration maps */
		public void Reset() {
			scopes.Clear();
			currentScope = null;
			pendingScopes = 0;
		}

		/* Add the given data to the top-most set */
		public void AddDeclaration(NamespaceNode earg) {
			if (currentScope == null) {
				// Each push except the last gets a null placeholder, and the new list stands for
				// the last one; two pushes then a declaration add one null and one list.
				if (pendingScopes > 0) {
					for (int _i = 0; _i < pendingScopes - 1; _i++)
						scopes.Add(null);
					pendingScopes = 0;
				}
				currentScope = new List<NamespaceNode>();
				scopes.Add(currentScope);
			}

			currentScope.Add(earg);
		}

		/* Create a new set and make it the top-most set */
		public void PushScope() {
			currentScope = null;
			pendingScopes++;
		}

		/* Remove the top-most declaration set */
		public void PopScope() {
			bool popSet = false;

			// A pending push has no entry in scopes, so popping it removes nothing; once none
			// remain, the current scope falls back to the top entry, which may be a null
			// placeholder.
			if (pendingScopes > 0) {
				pendingScopes--;
				if (pendingScopes != 0)
					return;

				popSet = true;
			}

			int nA = scopes.Count;
			if (!popSet && nA > 0) {
				nA--;
				scopes.RemoveAt(nA);
			}

			currentScope = (nA > 0 ? scopes[nA - 1] : null);
		}

		/* Find the latest declaration bound to the given prefix */
		public NamespaceNode FindDeclaration(string ns) {
			// A null prefix is looked up as the empty (default) prefix.
			if (ns == null)
				ns = "";

			// Searches from the innermost scope outward, so the nearest binding of a prefix wins.
			for (int i = scopes.Count - 1; i >= 0; i--) {
				List<NamespaceNode> scope = scopes[i];
				if (scope != null) {
					for (int j = 0; j < scope.Count; j++) {
						NamespaceNode declInfo = scope[j];
						if (ns.Equals(declInfo.GetPrefix()))
							return declInfo;
					}
				}
			}

			return null;
		}
	}

	/* Simple dictionary class that is tuned for strings */
	internal class StringAtomizer {
		private AtomEntry2[] entries;
		private int count;
		private int mask;
		private int seed;

		public StringAtomizer() {
			mask = 31;
			entries = new AtomEntry2[mask + 1];
			// Seeding from the tick count makes hash values differ between instances.
			seed = Environment.TickCount;
		}

		public string Intern(System.Text.StringBuilder chArr, int start, int end) {
			int length = end - start;
			if (length <= 0)
				return "";

			// Get the hashcode.
			int H = seed + length;
			H += chArr[start] ^ (H << 7);

			for (int i = start + 1; i < end; i++)
				H += chArr[i] ^ (H << 7);

			// Folds high bits down, because the bucket index uses only the low bits selected by
			// mask.
			H -= H >> 17;
			H -= H >> 11;
			H -= H >> 5;

			// Simple Get() method
			AtomEntry2 mE;
			for (mE = entries[H & mask]; mE != null; mE = mE.next) {
				if (mE.hashCode == H && MatchesSpan(mE.Text, chArr, start, end))
					return mE.Text; // Found Entry
			}

			// A new string is created only when no stored entry matches the span.
			return AddEntry((chArr.ToString(start, length)), H);
		}

		/// <summary>
		/// count is compared before it is incremented, so with mask 31 the table grows as the 32th
		/// entry is added.
		/// </summary>
		private string AddEntry(string s, int H) {
			// create non-existing entry
			int index = H & mask;
			AtomEntry2 mE = new AtomEntry2(s, H, entries[index]);
			entries[index] = mE;

			// if the count exceeds the threshold, resize the table.
			if (count++ == mask)
				Grow();

			return s;
		}

		/* grow the hash table capacity */
		private void Grow() {
			// Mask 31 becomes 63, giving 64 buckets; entries are relinked by their stored hashCode
			// without rehashing, reversing order within each chain.
			int newHC = ((mask << 1) + 1);
			AtomEntry2[] hashArray = new AtomEntry2[(newHC) + 1];
			foreach (AtomEntry2 head in entries) {
				for (AtomEntry2 mE = head; mE != null; ) {
					int index = mE.hashCode & newHC;
					AtomEntry2 newMe = mE.next;
					mE.next = hashArray[index];
					hashArray[index] = mE;
					mE = newMe;
				}
			}

			entries = hashArray;
			mask = newHC;
		}

		public static bool MatchesSpan(string str, System.Text.StringBuilder chArr, int start, int end) {
			int strlen = end - start;
			// Length is checked first, so the character loop never reads past the span.
			if (strlen != str.Length)
				return false;

			for (int i = 0; i < strlen; i++)
				if (str[i] != chArr[start + i])
					return false;

			return true;
		}

		internal class AtomEntry2 {
			public string Text;      // Key of the entry
			public int hashCode;       // Hashcode of key
			public AtomEntry2 next;     // Next Hashtableentry in the list

			public AtomEntry2(string k, int h, AtomEntry2 nexte) {
				Text = k;
				hashCode = h;
				next = nexte;
			}
		}
	}
}
