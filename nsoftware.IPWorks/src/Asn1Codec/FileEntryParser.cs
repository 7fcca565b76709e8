/*
 * Reads whitespace- or semicolon-separated listing lines, using a header line to give each column
 * a name. ParseHeader turns the header into an ordered list of field names. ParseValues then
 * matches each value token to the name at the same position and keeps the filename, filetime and
 * filesize fields. The constructor parses the header, so ParseValues can be called right after
 * construction.
 */
using System;

using Support;

namespace Asn1Codec
{
    internal class FileEntryParser
    {
        private String[] fieldNames;

        private String line;

        private String fileTime = "";
        private bool complete;
        private String fileName = "";
        private long fileSize;

        internal FileEntryParser(String e)
        {
            ParseHeader(e);
        }

        public String GetLine()
        {
            return line;
        }

        public void ParseHeader(String e)
        {
            ObjectList tokens = new ObjectList();
            // Spaces and semicolons both act as separators, so runs of either produce one token
            // per non-empty field.
            StringTokenizer tokenizer = new StringTokenizer(e, " ;");
            while (tokenizer.HasMoreTokens())
            {
                String s = tokenizer.NextToken();
                s = s.Trim();
                tokens.Add(s);
            }
            fieldNames = (String[])tokens.ToArray(typeof(String));
            line = e;
        }

        public bool IsComplete()
        {
            return complete;
        }

        public long GetFileSize()
        {
            return fileSize;
        }

        public String GetFileTime()
        {
            return fileTime;
        }

        public String GetFileName()
        {
            return fileName;
        }

        public void ParseValues(String e)
        {
            StringTokenizer v = new StringTokenizer(e, " ;");
            // Stops at whichever list runs out first: extra values beyond the header are ignored,
            // and missing values leave the earlier results unchanged.
            for (int i = 0; i < fieldNames.Length && v.HasMoreTokens(); i++)
            {
                String s = v.NextToken();
                String n = fieldNames[i];
                if (CodecUtilities.EqualsIgnoreCase(n, "filename"))
                {
                    fileName = s;
                }
                else if (CodecUtilities.EqualsIgnoreCase(n, "filetime"))
                {
                    // Several filetime columns are joined with single spaces. This appends to
                    // whatever fileTime already holds, including text from earlier calls.
                    if (fileTime.Length > 0)
                    {
                        fileTime += " ";
                    }
                    fileTime += s;
                }
                else if (CodecUtilities.EqualsIgnoreCase(n, "filesize"))
                {
                    // long.Parse throws on non-numeric text, so a malformed size aborts the rest
                    // of the line. For example, header "filename;filesize" and values "a.txt 12"
                    // give fileName "a.txt" and fileSize 12.
                    fileSize = long.Parse(s);
                }
            }
        }
    }
}
