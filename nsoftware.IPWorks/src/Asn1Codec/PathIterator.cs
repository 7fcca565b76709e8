/*
 * Splits a dotted, bracketed path into segments and hands them out one at a time. SetPath must
 * come before Next or HasNext can yield anything. Reset empties the current segment list. IsPath
 * is a separate static check for whether a string uses this syntax at all.
 */
namespace Asn1Codec {

using System;
using Support;

/// <summary>
/// <code>PathIterator</code> is helper class for parsing array operation.
/// </summary>
internal class PathIterator {
    private ObjectList arrayExpression;
    /// <summary>
    /// Index of the segment Next will return next.
    /// </summary>
    private int self;

    public void Reset() {
        if (arrayExpression != null) {
            arrayExpression.Clear();
        }
        self = 0;
    }

    public void SetPath(String path) {
        arrayExpression = Split(path);
        self = 0;
    }

    public String Next() {
        // Returns null instead of throwing once all segments are consumed or no path was set.
        if (arrayExpression == null || !HasNext()) {
            return null;
        }
        return (String) arrayExpression.GetItem(self++);
    }

    public bool HasNext() {
        return arrayExpression != null && self < arrayExpression.GetCount();
    }

    /// <summary>
    /// Decide whether the path is a array operation
    /// </summary>
    public static bool IsPath(String path) {
        if (CodecUtilities.IsNullOrEmpty(path)) {
            return false;
        }
        if (path[0] == '$') {
            return true;
        }
        if (path[0] == '/') {
            return false;
        }
        // The bracket-quote form, e.g. a['b'], counts as a path.
        if (path.IndexOf("['", System.StringComparison.Ordinal) >= 0 && path.IndexOf("']", System.StringComparison.Ordinal) > 0) {
            return true;
        }
        int idx = path.IndexOf('.');
        // The first dot must not lead and must be followed by something other than a dot or slash,
        // so a.b is a path while a..b, a./c and .b are not.
        if (idx > 0 && path.Length > idx + 1 && path[idx + 1] != '.' && path[idx + 1] != '/') {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Parse the path like "path.array[1].etc[2:3,4]" to be a queue -> path, array, [1], etc, [2:3,4].
    /// </summary>
    private static ObjectList Split(String path) {
        ObjectList pathQueue = new ObjectList();
        int startPos = 0;
        int len = path.Length;
        char ch;
        // Any character other than a dot or quote works as the starting previous character.
        char last = '0';

        if (len <= 0) {
            return pathQueue;
        }

        for (int i = 0; i < len; i++) {
            ch = path[i];
            switch (ch) {
                case '.':
                    // A second consecutive dot emits a .. segment, e.g. a..b gives a, .., b.
                    if (last == '.') {
                        pathQueue.Add("..");
                    } else if (i - startPos > 0) {
                        pathQueue.Add(CodecUtilities.SubstringRange(path, startPos, i));
                    }
                    startPos = i+1;
                    break;
                case '[':
                    if (i - startPos > 0) {
                        pathQueue.Add(CodecUtilities.SubstringRange(path, startPos, i));
                    }
                    // startPos stays on the bracket so the index segment keeps its brackets, e.g.
                    // array[1] gives array and [1].
                    startPos = i;
                    break;
                case ']':
                    // After a closing quote the segment drops the [' and '] around it, e.g.
                    // a['b.c'] gives a and b.c.
                    if (last == '\'') {
                        pathQueue.Add(CodecUtilities.SubstringRange(path, startPos + 2, i - 1));
                    } else {
                        pathQueue.Add(CodecUtilities.SubstringRange(path, startPos, i + 1));
                    }
                    startPos = i + 1;
                    break;
                case '\'':
                    // Jumps i to the matching quote so dots and brackets inside quotes are not
                    // split on; an unmatched quote leaves i unchanged.
                    for (int m = i + 1; m < len; m++) {
                        if (path[m] == '\'' ) {
                            i = m;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
            last = ch;
        }
        // Text after the last delimiter becomes the final segment.
        if (startPos < len) {
            pathQueue.Add(CodecUtilities.SubstringFrom(path, startPos));
        }
        return pathQueue;
    }

}
}
