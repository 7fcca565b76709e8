/*
 * Reads a series of numbered files as one continuous byte stream. When the path has a run of '?'
 * after its first character, OpenNextFile replaces that run with the zero-padded fileIndex and
 * opens the result. ReadByte and Available move on to the next number whenever the current file
 * reports no bytes available. The series ends when a later file cannot be opened. A path without
 * such a run reads just the one named file, and Seek and CanSeek act only on the file that is open
 * now.
 */
namespace Asn1Codec
{
using System;
using System.IO;
using Support;

internal class SplitFileReader : StreamAdapter
{	
	private StreamAdapter currentStream;

	/// <summary>
	/// Stays true until a numbered file fails to open, and from then on no more files are tried.
	/// </summary>
	private bool hasSerialNumber;  	//true if filename has SN, false if does not have sn
	/// <summary>
	/// Holds the number used for the next file name, so after n numbered files have opened it
	/// equals n.
	/// </summary>
	private int fileIndex;		//Sequential serial number

	/// <summary>
	/// Keeps the template with its '?' run, so each new name is built from it again rather than
	/// from the last name.
	/// </summary>
	private String fileName = "";

   public SplitFileReader(String path)  {
        fileName = path;
        OpenNextFile(path);
    }
	
    /// <summary>
    /// Closes the previous file before it builds and opens the next name, so only one file is open
    /// at a time.
    /// </summary>
    private void OpenNextFile(String path) {
        try {
            if (currentStream != null) {
                currentStream.Close();
            }
        } catch (System.IO.IOException ioe) {
            throw new MailException(304, "Error closing file \"" + path + "\".");
        }

        if (path.IndexOf("?", StringComparison.Ordinal) > 0) {
            hasSerialNumber = true;
            int markerStart = path.IndexOf("?", StringComparison.Ordinal);
            int markerLength = 0;
            for (int i = markerStart; i < path.Length; i++) {
                if (path[i] != '?') {
                    break;
                } else {
                    markerLength = markerLength + 1;
                }
            }
            // Example: "part???.dat" with fileIndex 7 gives "part007.dat". An index with more
            // digits than markers, such as 1234, is used without padding.
            String serial = "" + fileIndex;
            while (markerLength > serial.Length) {
                serial = "0" + serial;
            }
            path = CodecUtilities.SubstringRange(path, 0, markerStart) + serial + CodecUtilities.SubstringFrom(path, markerStart + markerLength);
            fileIndex++;
        }

        bool exists = new FilePath(path).Exists();
        // For a numbered path fileIndex has already been incremented above, so this existence
        // check applies only to an unnumbered path.
        if (fileIndex == 0 && !exists) {
            throw new MailException(4, "File \"" + path + "\" does not exist.");
        }
        try 
        {
            currentStream = StreamAdapter.FromStream(new BufferedReadStream(StreamAdapter.ToStream(new FileReadStream(path))));
        } catch (System.IO.IOException ioe) {

            // Only the first file must open; a later numbered file that
            // cannot be opened ends the sequence.
            if (fileIndex > 0) {
                currentStream = null;
                hasSerialNumber = false; 
                // Undoes the increment for the file that failed, so GetFileIndex counts only the
                // files that actually opened.
                fileIndex--;
            } else {
                throw new MailException(4, "Cannot open file \"" + path + "\" for reading.");
            }
        }
	}

   public override int ReadByte() {
        // Rolls over before reading. The Available call can itself have opened a further file
        // already.
        if (hasSerialNumber && Available() == 0) {
            OpenNextFile(fileName);
        }
        if (currentStream != null) {
            return currentStream.ReadByte();
        } else {
            return -1;
        }
    }

   public override int ReadInto(byte[] buffer) {
        return ReadRange(buffer, 0, buffer.Length);
    }

   /// <summary>
   /// Returns -1 only when not even the first byte can be read. Otherwise it returns the number of
   /// bytes stored, which can be less than count when the data runs out.
   /// </summary>
   public override int ReadRange(byte[] buffer, int offset, int count) {
    
        if (buffer == null) {
            throw new NullReferenceException();
        } else if ((offset < 0) || (offset > buffer.Length) || (count < 0) ||
                    ((offset + count) > buffer.Length) || ((offset + count) < 0)) {
            throw new Exception();
        } else if (count == 0) {
            return 0;
        }

        int value = ReadByte();
        if (value == -1) {
            return -1;
        }

        buffer[offset] = (byte) value;
        int read = 1;
        try {
            for (; read < count; read++) {
                value = ReadByte();
                if (value == -1) {
                    break;
                }
                if (buffer != null) {
                    buffer[offset + read] = (byte) value;
                }
            }
        } catch (System.IO.IOException ioe) {}

        return read;
    }

   /// <summary>
   /// The position is relative to the current file only, not to the whole series.
   /// </summary>
   public override long Seek(long position) {
        return (long) currentStream.Seek(position);
    }

   public override int Available() {
        if (hasSerialNumber && currentStream.Available() == 0) {
            OpenNextFile(fileName);
        }

        if (currentStream != null) {
            return currentStream.Available();
        } else {
            return 0;
        }
    }

   public override void Close() {
        if (currentStream != null) {
            currentStream.Close();
        }
    }

   public override bool CanSeek() {
        return currentStream.CanSeek();
    }

   public int GetFileIndex() {
        return fileIndex;
    }
}
}
