/*
 * Writes one output stream across numbered files, each holding at most maxSize bytes. When maxSize
 * is positive and the path has a run of '?' after its first character, OpenNextFile puts the
 * zero-padded fileIndex in place of the run. WriteRange and WriteByte track position and open the
 * next file once the current one is full. Otherwise all output goes to the one named file.
 * WriteString, WriteBytes, WriteLong and WriteChar all pass through WriteRange or WriteByte, so
 * the same limit applies to them.
 */
namespace Asn1Codec
{
using System;
using System.Text;
using System.IO;
using Support;

internal class SplitFileWriter : StreamAdapter
{
    internal StreamAdapter currentStream;
	
	private bool overwrite;			 // Overwrite
	
	private long maxSize;			 // MaxSize
	/// <summary>
	/// Counts the bytes written to the current file and is reset to 0 each time a file is opened.
	/// </summary>
	private long position;		 // Position
	/// <summary>
	/// Counts the files opened in numbered mode and stays 0 for a single unnumbered file.
	/// </summary>
	private int fileIndex;		 //Serial Number	

	/// <summary>
	/// Keeps the unsubstituted template, so each rollover builds its name from it again.
	/// </summary>
	private String fileName = "";

	public SplitFileWriter(String path, long maxFileSize, bool allowOverwrite)  {
    
        maxSize = maxFileSize;
        fileName = path;
        overwrite = allowOverwrite;
        OpenNextFile(path);
        
    }

    private void OpenNextFile(String path) 
    {
        try  {
            if (currentStream != null) {
                currentStream.Close();
            }
        } catch (System.IO.IOException ioe) {
            throw new MailException(304, "Error closing file \"" + path + "\".");
        }

        position = 0;

        // Numbering needs a positive limit and a '?' after the first character; otherwise all
        // output goes to the single unnumbered path.
        if (maxSize > 0 && path.IndexOf("?", StringComparison.Ordinal) > 0) {
            int markerStart = path.IndexOf("?", StringComparison.Ordinal);
            int markerLength = 0;
            for (int i = markerStart; i < path.Length; i++) {
                if (path[i] != '?') {
                    break;
                } else {  
                    markerLength = markerLength + 1;
                }
            }
            // Example: "out??.bin" with fileIndex 3 becomes "out03.bin", and fileIndex then
            // becomes 4.
            String serial = "" + fileIndex;
            while (markerLength > serial.Length) {
                serial = "0" + serial;
            }
            path = CodecUtilities.SubstringRange(path, 0, markerStart) + serial + CodecUtilities.SubstringFrom(path, markerStart + markerLength);
            fileIndex++;
        }

        bool exists = new FilePath(path).Exists();
        // Checked again for each numbered file, so an existing later file stops the output with
        // this error partway through the stream.
        if (!(overwrite) && exists) {
            throw new MailException(8, "File \"" + path + "\" exists and Overwrite is set to false.");
        }

        try 
        {
            currentStream = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.ToStream(new FileSource(path))));
        } catch (System.IO.IOException ioe) {
            throw new MailException(3, "Cannot create file \"" + path + "\".");
        }
    }

    private bool IsNumbered()
    {
        // Tests the template, not the substituted name, so it matches the condition OpenNextFile
        // uses to number files.
        return (maxSize > 0) && (fileName.IndexOf("?", StringComparison.Ordinal) > 0);
    }

    public override void WriteString(String text) 
    {
        // The text is encoded as UTF-8 and split up by WriteRange, so one multi-byte character can
        // end up split across two files.
        WriteBytes(CodecUtilities.Utf8Encoding().GetBytes(text));
    }

    public override void WriteLong(long value) 
    {
        // Goes through WriteByte as one call, so it adds exactly one to position.
        WriteByte((int) value);
    }

    public override void WriteChar(char value) 
    {
        WriteByte((int) value);
    }

    public override void WriteBytes(byte[] buffer) 
    {
        WriteRange(buffer, 0, buffer.Length);
    }

    public override void WriteRange(byte[] buffer, int offset, int count) 
    {
        if (buffer == null) {
            throw new NullReferenceException();
        } else if ((offset < 0) || (offset > buffer.Length) || (count < 0) ||
                ((offset + count) > buffer.Length) || ((offset + count) < 0)) {
            throw new Exception();
        } else if (count == 0) {
            return;
        }

        // Example: with maxSize 100, position 70 and count 50, the first 30 bytes fill the current
        // file. The next file is then opened, and the other 20 bytes go into it, leaving position
        // at 20.
        while (count > 0) {
            int chunk = (int) count;
            if (IsNumbered()) {
                chunk = (int) Math.Min(count, maxSize - position);
            }
            currentStream.WriteRange(buffer, offset, chunk);
            offset += chunk;
            count -= chunk;
            position += chunk;

            // Rolls over as soon as a file is full, so a write that ends exactly at the limit has
            // already created the next file, which may stay empty.
            if (IsNumbered() && (position >= maxSize)) {
                OpenNextFile(fileName);
            }
        }
    }

    public override void Flush() 
    {
        currentStream.Flush();
    }

    public override void Close() 
    {
        // Closes only the current file, because earlier files were closed as each rollover
        // happened.
        currentStream.Close();
    }

    public override void WriteByte(int value) 
    {
        // Unlike WriteRange, this rolls over just before writing, once the previous writes have
        // filled the file.
        if (IsNumbered() && (position >= maxSize)) {
            OpenNextFile(fileName);
        }
        
        try {
            currentStream.WriteByte((int) value);
        } catch (System.IO.IOException ioe) {
            // An IOException from the byte write is reported as a create failure, using the
            // template name.
            throw new MailException(3, "Cannot create file \"" + fileName + "\".");
        }
        
        position = position + 1;
    }

    public int GetFileIndex() {
        return fileIndex;
    }
}
}
