/*
 * Compresses one source into an archive and extracts one archive back to a file or stream, on top
 * of the base component's state. SaveArchive reads from compressSource, set by SetInputStream or
 * SetInputBytes2. If that is null, it opens fileName, and it writes to OutputStream or else to a
 * file at ArchivePath. ExtractArchive reads InputStream or ArchivePath and, when WriteToFile is
 * set, writes to fileName, deriving that name from the archive name when it is empty. Both methods
 * set State while they run and reset it in a finally block, which also closes the streams.
 */
using System;
using System.IO;

using Support;

namespace Asn1Codec {
  internal class ArchiveComponent2 : ArchiveComponent3, IArchiveComponent {
    /// <summary>
    /// The source SaveArchive compresses; while null, SaveArchive opens the file named by fileName
    /// instead. Reset clears it.
    /// </summary>
    private StreamAdapter compressSource = null;
    private String fileComment = "";

    public ArchiveComponent2(Object options, Object owner) : base(owner) {
      if (options is ArchiveOptions) {
        Callbacks = (ArchiveOptions)options;
      }
    }

    public void WriteBytes(byte[] buffer, int offset, int count) {
      ReportProgress(buffer, count, ArchivePath, BytesProcessed);
    }

    public String GetFileName() {
      return fileName;
    }

    public void SetFileName(String name) {
      // Only state 2, which SaveArchive sets while compressing, blocks renaming here; the other
      // setters use IsBusy instead.
      if (State == 2) {
        ThrowError(125, "Component is busy.");
      }

      fileName = ConvertSeparators(name);
    }

    public void ReadFromBytes(byte[] data) {
      if (IsBusy()) {
        ThrowError(125, "Component is busy.");
      }

      ResetState();
      SetInputBytes(data);
      ArchivePath = "";
    }

    private String fileName = "";
    private byte[] inputBytes = EmptyBytes.NoBytes;

    public void SetInputBytes2(byte[] data) {
      if (IsBusy()) {
        ThrowError(125, "Component is busy.");
      }

      ResetState();

      // The wrapped array becomes the compression source, and inputBytes keeps the same array so
      // GetArchiveBytes can hand it back.
      StreamAdapter stream = new ByteArrayStream(data);
      inputBytes = data;
      SetInputStream(stream);
    }

    public byte[] GetArchiveBytes() {
      if (inputBytes == null) {
        return EmptyBytes.NoBytes;
      } else {
        return inputBytes;
      }
    }


    protected internal override String ApplyOption(PropertyRequest request) {
      // A query returns the streaming flag as text; a set parses the request as a bool. Options
      // not matched here fall through to the base class.
      if (request.Matches("writetoprogressevent")) {
        if (request.IsQuery()) {
          return IsStreamingEnabled().ToString() ?? "";
        } else {
          SetStreaming(request.GetBool());
          return "";
        }
      } else if (request.Matches("FileComment")) {
        if (request.IsQuery()) {
          return fileComment;
        } else {
          fileComment = request.GetValue();
          return "";
        }
      } else {
        return base.ApplyOption(request);
      }
    }

    protected internal bool EndsWithSeparator(String path) {
      if (path.Length == 0) {
        return false;
      }
      // For example, "dir/" and "dir\" give true and "dir/a.txt" gives false.
      char last = path[path.Length - 1];
      return last == '/' || last == '\\';
    }

    public void SetInputStream(StreamAdapter stream) {
      compressSource = stream;
    }

    public void SetSourceStream(StreamAdapter stream) {
      InputStream = stream;
    }

    public void SetOutputStream(StreamAdapter stream) {
      OutputStream = stream;
    }

    public void SaveArchive() {
      if (IsBusy()) {
        ThrowError(125, "Component is busy.");
      }

      // RequestWarning reports a cancel by setting cancel[0]; a cancel here returns before any
      // stream is opened, so nothing needs closing.
      bool[] cancel = new bool[1];
      RequestWarning(0, cancel);
      if (cancel[0]) {
        return;
      }

      StreamAdapter output = OutputStream;

      if (output == null) {
        try {
          output = new FileSource(ArchivePath);
        } catch (IOException ) {
          throw new MailException(112, "Unable to write to specified archive file.");
        }
      }

      StreamAdapter input = compressSource;

      if (input == null) {
        try {
          input = new FileReadStream(fileName);
        } catch (IOException ) {
          throw new MailException(111, "File " + fileName + " not found.");
        }
      }

      try {
        State = 2;
        TotalSize = input.AvailableBytes();
        LzwCodec._xVC(input, output, Callbacks, TotalSize);
        NotifyStage(0);
        WaitFor(0);
      } catch (IOException ex) {
        throw new MailException(150, ex.Message);
      } finally {
        // After compressing, State returns to 1, whereas ExtractArchive's finally block resets it
        // to 0.
        State = 1;
        try {
          // A caller-supplied output stays open unless CloseStreamAfterCompress is set, while a
          // FileSource opened above is closed because OutputStream is null. The input is closed in
          // either case, including a caller-supplied compressSource.
          if (CloseStreamAfterCompress || OutputStream == null) {
            if (output != null) {
              output.CloseAdapter();
            }
          }
          if (input != null) {
            input.CloseAdapter();
          }
        } catch (IOException ) {
        }
      }
    }

    public void ExtractArchive() {
      Aborted = false;

      if (IsBusy()) {
        ThrowError(125, "Component is busy.");
      }

      if (InputStream == null && ArchivePath.Equals("")) {
        ThrowError(119, "A valid archive stream or filename must be specified.");
      }

      if (WriteToFile && fileName.Length == 0) {
        String name = GetFileName(ArchivePath);

        // For example, a name of "data.Z" gives the output name "data", and "data.gz" gives
        // "data.gz.uncompressed".
        if (name.EndsWith(".Z", StringComparison.Ordinal)) {
          name = CodecUtilities.SubstringRange(name, 0, name.LastIndexOf(".Z", StringComparison.Ordinal));
        } else {
          name += ".uncompressed";
        }

        fileName = fileName.Length == 0 ? name : fileName;
      }

      StreamAdapter input = InputStream, output = null;

      try {
        if (input == null) {
          input = new FileReadStream(ArchivePath);
        }

        if (WriteToFile) {
          CreateOutputDirectory(fileName);
          output = new FileSource(fileName);
        }
      } catch (IOException ex) {
        throw new MailException(ex);
      }

      // Unlike SaveArchive, this method checks for a cancel only after the streams are open. An
      // early return still passes through the finally block, which closes them and resets State.
      try {
        State = 3;
        bool[] cancel = new bool[1];
        RequestWarning(0, cancel);
        if (cancel[0]) {
          return;
        }
        TotalSize = input.AvailableBytes();
        LzwCodec._0MC(input, output, Callbacks, TotalSize);
        NotifyStage(0);
        WaitFor(0);
      } catch (IOException ex) {
        throw new MailException(ex);
      } finally {
        State = 0;
        try {
          if (input != null) {
            input.CloseAdapter();
          }
          if (output != null) {
            output.CloseAdapter();
          }
        } catch (IOException ) {
        }
      }
    }

    public void Reset() {
      // Along with this class's own fields, Reset restores the base archive path, overwrite,
      // streaming and encoding settings to their defaults.
      SetArchivePath("");
      SetAllowOverwrite(false);
      SetStreaming(false);
      SetEncodingName("");
      Aborted = false;
      compressSource = null;
      inputBytes = EmptyBytes.NoBytes;
      fileName = "";
      fileComment = "";
    }

    protected internal override void FinishOperation() {
      return;
    }
  }
}
