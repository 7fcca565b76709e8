/*
 * A stack of path levels, each with a name, a settable value and a sibling number. BuildPath
 * renders the levels as a slash path, showing unnamed levels by their sibling number.
 */
namespace Asn1Codec
{
	using Support;

	internal class PathStack
	{
		private string[]	names = new string[16];
		private int[]		values = new int[16];
		private int[]		counts = new int[16];
		private int			depth, capacity = 16;

		/// <summary>
		/// Independent of the stack; it is only stored and returned.
		/// </summary>
		private int			marker;

		public void Clear()											{ depth = 0; }
		
		public void Push(string name)
		{
			if(depth == capacity)
			{
				capacity *= 2;

				string[]	newNames = new string[capacity];
				int[]		newValues = new int[capacity];
				int[]		newCounts = new int[capacity];

				ArrayUtil.Copy(names,  0, newNames, 0, depth);
				ArrayUtil.Copy(values,  0, newValues, 0, depth);
				ArrayUtil.Copy(counts, 0, newCounts, 0, depth);

				names = newNames;
				values = newValues;
				counts = newCounts;
			}

			// counts[depth] numbers the siblings pushed at this depth since their parent was
			// pushed, so repeated unnamed levels get 1, 2 and so on.
			counts[depth]++;
			names[depth] = name;
			values[depth] = 0;
			depth++;
		}

		public void Pop()
		{
			// Resets the child counter of the level being popped; the bound check matters when the
			// stack is full, because counts has no slot past capacity.
			if(depth < capacity)
				counts[depth] = 0;
			depth--;
		}

		public void SetMarker(int value)							{ marker = value; }
		public int GetMarker()										{ return marker; }
		public string PeekName()									{ return names[depth - 1]; }
		public string NameAt(int index)								{ return names[index]; }

		public void SetTopValue(int value)							{ values[depth - 1] = value; }
		public int PeekValue()										{ return values[depth - 1]; }
		public int ValueAt(int index)								{ return values[index]; }

		public void IncrementTop()									{ values[depth - 1]++; }	
		public int Depth()											{ return depth; }

		public string BuildPath()
		{
			string path = "";
			// Empty names print as their sibling number, e.g. pushing a, then two unnamed levels
			// with a pop between them, gives /a/[2].
			for(int i = 0; i < depth; i++) if(names[i].Length > 0)	{ path = (path + ("/" + names[i])); } else				{ path = (path + ("/[" + counts[i] + "]")); }
			return path;
		}
	}
}
