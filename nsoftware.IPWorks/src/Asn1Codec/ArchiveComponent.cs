/*
 * Reads, writes and edits zip archives held as a list of entries and stored in a file, an input
 * stream or an in-memory byte array. BeginRun opens a ZipArchiveFile reader on whichever source is
 * set, and LoadEntries rebuilds Entries from it at matching indices, which also marks the archive
 * as scanned. Initialize picks an ICommandBuffer writer and passes each selected entry through
 * ProcessEntry to CreateEntryWriter. CreateEntryWriter registers a ZipEntryData, streams the
 * content into the writer and hands sizes and hash back to the entry. AppendToArchive, DeleteFiles
 * and UpdateFiles rewrite an existing archive file and then call BeginRun again, so Entries
 * matches the new contents. Extraction runs through the ProcessEntry(int) override, and
 * ApplyOption exposes the settings as named string options.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

using System.IO;
using System.Security;


using Support;

namespace Asn1Codec
{
internal class ArchiveComponent: ArchiveTaskBase, IArchiveComponent
{
   /// <summary>
   /// Written into new archives by Initialize and AppendToArchive, and replaced by the archive's
   /// own comment whenever LoadEntries runs. SetArchiveComment maps null to "", so this is not null
   /// after any setter call.
   /// </summary>
   protected internal string ArchiveComment = "";

   /// <summary>
   /// Archive-wide password. When it is non-empty it wins over per-entry passwords in
   /// CreateEntryWriter. SetPassword2 and LoadEntries also copy it into each entry's link target,
   /// which OnEntryStart encodes for the reader.
   /// </summary>
   private string password = "";

   /// <summary>
   /// Passed with maximumModelOrder to PpmdEncoder, and used only when compressionMethod is 1.
   /// </summary>
   private int subAllocSize = 64;

   private int maximumModelOrder = 16;

   /// <summary>
   /// Passed to TransformEncoder, and used only when compressionMethod is 2.
   /// </summary>
   private int blockSize = 9;

   /// <summary>
   /// When false, Initialize leaves ActiveWriter open and moves compressPhase to PhaseOpen. The
   /// next Initialize then skips writer setup and adds its selected entries to the same writer.
   /// </summary>
   private bool closeArchiveAfterCompress = true;

   /// <summary>
   /// events is kept as Callbacks only when it implements IBatchEvents; any other object leaves
   /// Callbacks as the base constructor set it.
   /// </summary>
   public ArchiveComponent(object events, object owner) : base(owner)
   {
      if (events != null && (events is IBatchEvents))
      {
         this.Callbacks = (IBatchEvents)events;
      }
   }

          public const int Idle  = 0;
          public const int Working  = 1;
          public const int Completed  = 2;
          public const int Failed  = 3;

   /// <summary>
   /// Opened by BeginRun as a ZipArchiveFile. AppendToArchive replaces it with a ZipFileWriter and
   /// casts it back to that type, so code that casts assumes it ran after AppendToArchive set it.
   /// </summary>
   protected internal ZipArchiveFile Reader;


   /// <summary>
   /// Set by LoadFromBytes and cleared by SetArchivePath. When it is non-empty and no InputStream
   /// is set, BeginRun reads from it, and AppendToArchive, DeleteFiles and UpdateFiles refuse to
   /// run.
   /// </summary>
   private byte[] memoryArchive; // (byte [])
   internal bool MarkAsText; // (bool)
   internal bool EnableStreamingEncryption; // (bool)
   internal bool AesGenerateUniqueKeys; // (bool)
   private bool ignoreVersion; // (bool)
   private bool useFileModifiedByte; // (bool)
   private bool inheritPermissions; // (bool)
   /// <summary>
   /// Used only when the archive-wide password is set. A value of 0 takes the non-AES branch in
   /// CreateEntryWriter, and any other value goes to SetAesStrength.
   /// </summary>
   private int encryptionStrength; // (int)
   /// <summary>
   /// Written as the first long into a new writer by Initialize.
   /// </summary>
   private long startingOffset; // (long)
   /// <summary>
   /// Values stored in the inherited State field: BeginRun sets reading, write operations set
   /// writing, and finishing or failing resets to 0.
   /// </summary>
   private const int StateIdle = 0;
   private const int StateReading = 1;
   private const int StateWriting = 2;
   private const int HashErrorCode = 199;
   private const int UnknownErrorCode = 199;
   /// <summary>
   /// 0, 1 and 2 choose both the encoder in CreateCompressor and the zip method id in
   /// CreateEntryWriter (8, 98 and 12). Any other value gets LzCompressor, but CreateEntryWriter
   /// then sets no method id.
   /// </summary>
   private int compressionMethod; // compression method (int)
   private bool forceZip64; // forceZip64 (bool)
   /// <summary>
   /// Consulted by GetArchiveEncoding only when EncodingName is empty.
   /// </summary>
   private bool useIbm437;
   /// <summary>
   /// Set to true by LoadEntries and to false by Reset. UpdateFiles throws error 116 while it is
   /// false, and CheckPasswords calls BeginRun first in that case.
   /// </summary>
   private bool scanned;
   private bool enableDeleteFileEvents; // EnableDeleteFileEvents (bool)
   /// <summary>
   /// PhaseIdle means Initialize must build a new writer. PhaseOpen means ActiveWriter is still
   /// open from a run with closeArchiveAfterCompress false.
   /// </summary>
   private int compressPhase = PhaseIdle;
   /// <summary>
   /// Forwarded to Reader.SetSkipChecks each time BeginRun opens a reader.
   /// </summary>
   private bool usePlatformCompressionApi; // PlatformCompressionApi
   /// <summary>
   /// When true, BeginRun calls ReadCentralDirectory before it loads entries.
   /// </summary>
   private bool readCentralDirectory = false;
   /// <summary>
   /// The writer in use during Initialize. It stays alive between calls while compressPhase is
   /// PhaseOpen and is set to null when the archive is closed.
   /// </summary>
   internal ICommandBuffer ActiveWriter;

   private static int PhaseIdle = 0;
   private static int PhaseOpen = 1;


   /* public methods */

   public void OnData(byte[] buffer, int offset, int length) {
      this.ReportProgress (buffer, length, ArchivePath, BytesProcessed);
   }

   public void SetStartingOffset(long value)
   {
      this.startingOffset = value;
   }

   public long GetStartingOffset()
   {
      return this.startingOffset;
   }

   public bool GetInheritPermissions()
   {
      return this.inheritPermissions;
   }

   public void SetInheritPermissions(bool value)
   {
      this.inheritPermissions = value;
   }

   public String GetPassword2()
   {
      return this.password;
   }

   /// <summary>
   /// null becomes "". The new value is also stored as every existing entry's link target, and
   /// OnEntryStart reads that link target as the password to hand the reader.
   /// </summary>
   public virtual void SetPassword2(String value)
   {
      this.password=(value == null) ? "" : value;
      for  (int i = 0; i < this.Entries.GetCount() ; i++)
      {
         ((TarEntry)Entries.GetItem(i)).SetLinkTarget (this.password);
      }
   }

   public bool GetEnableDeleteFileEvents()
   {
      return this.enableDeleteFileEvents;
   }

   public bool GetCloseArchiveAfterCompress()
   {
      return this.closeArchiveAfterCompress;
   }

   public void SetCloseArchiveAfterCompress(bool value)
   {
      this.closeArchiveAfterCompress = value;
   }

   public int GetCompressionMethod()
   {
      return this.compressionMethod;
   }

   public void SetCompressionMethod( int value)
   {
      this.compressionMethod = value;
   }

   public int GetSubAllocSize()
   {
     return this.subAllocSize;
   }

   public void SetSubAllocSize (int value)
   {
     this.subAllocSize = value;
   }

   public int GetMaximumModelOrder()
   {
     return this.maximumModelOrder;
   }

   public void SetMaximumModelOrder(int value)
   {
     this.maximumModelOrder = value;
   }

   public int GetEncryptionStrength()
   {
     return this.encryptionStrength;
   }

   public void SetEncryptionStrength(int value)
   {
     this.encryptionStrength = value;
   }

   public String GetArchiveComment()
   {
     return this.ArchiveComment;
   }

   public void SetArchiveComment(String value)
   {
     if (value == null)
     {
        value = "";
     }

     this.ArchiveComment = value;
   }

   public Support.ObjectList GetEntries2()
   {
      return Entries;
   }

   /// <summary>
   /// Entries holds ArchiveEntry objects, which the rest of this class casts to TarEntry or
   /// ArchiveEntry when reading them.
   /// </summary>
   protected internal override void AddNewEntry()
   {
      Entries.Add(new ArchiveEntry());
   }

   /// <summary>
   /// Converts a password to bytes for the reader. An empty string gives an empty array, an empty
   /// EncodingName gives UTF-8, and any other name is used as the charset.
   /// </summary>
   private byte[] EncodePassword(String value)
   {
     if (value.Equals(""))
     {
       return new byte[0];
     }
     else if (EncodingName.Equals(""))
     {
       return CodecUtilities.EncodeUtf8Bytes(value);
     }
     else
     {
       return CodecUtilities.EncodeWithCharset(value, EncodingName);
     }
   }

   public void SetMarkAsText(bool value)
   {
     this.MarkAsText = value;
   }

   public bool GetMarkAsText()
   {
     return this.MarkAsText;
   }

   public void SetEnableStreamingEncryption(bool value)
   {
     this.EnableStreamingEncryption = value;
   }

   public bool GetEnableStreamingEncryption()
   {
     return this.EnableStreamingEncryption;
   }

   /// <summary>
   /// Also copies the flag to every existing entry through SetDirectory. CreateEntryWriter later
   /// reads that value as the uniqueKeys argument when no archive password is set.
   /// </summary>
   public void SetAesGenerateUniqueKeys(bool value)
   {
     this.AesGenerateUniqueKeys = value;
      for  (int i = 0; i < this.Entries.GetCount() ; i++)
      {
         ((TarEntry)Entries.GetItem(i)).SetDirectory (value);
      }
   }

   public bool GetAesGenerateUniqueKeys()
   {
     return this.AesGenerateUniqueKeys;
   }

   /// <summary>
   /// Dropping the in-memory archive makes the next BeginRun read from the path, unless an
   /// InputStream is set, which BeginRun checks first.
   /// </summary>
   public override void SetArchivePath(string value)
   {
     base.SetArchivePath(value);
     memoryArchive=null;
   }

   /// <summary>
   /// Stores the array reference itself, not a copy, and clears ArchivePath. The next BeginRun
   /// therefore reads these bytes when no InputStream is set, and AppendToArchive refuses to run
   /// while it holds bytes. Error 125 is thrown while the component is busy.
   /// </summary>
   public void LoadFromBytes(byte[] data)
   {
     if (this.IsBusy())
     {
       this.ThrowError (125,"Component is busy.");
     }

     try {
       ClearEntryStamps();
       ResetState();
       this.memoryArchive=data;
       ArchivePath = "";
     }
     catch (IOException exc) {
       ThrowWrapped(exc);
     }
   }
   
   /// <summary>
   /// Copies length bytes from offset into a new array, then loads it the same way as
   /// LoadFromBytes.
   /// </summary>
   public void LoadFromBuffer(byte[] data, int offset, int length)
   {
     this.LoadFromBytes (CodecUtilities.SliceBytes(data, offset, length));
   }

   /// <summary>
   /// Never returns null: a missing archive yields the shared EmptyBytes.Value array.
   /// </summary>
   public byte[] GetMemoryArchive()
   {
     if (this.memoryArchive==null)
     {
       return EmptyBytes.Value;
     }
     else
     {
       return this.memoryArchive;
     }
   }

   /// <summary>
   /// Handles named options. A query returns the value as a string, and a bool becomes "True" or
   /// "False" through string concatenation. A set stores the value and falls through to return "".
   /// Names not matched here go to the base class. For example, querying "markastext" after setting
   /// it to true returns "True".
   /// </summary>
   protected internal override string ApplyOption(PropertyRequest request)
   {
    if (request.Matches("StartingOffset"))
    {
      if (request.IsQuery()) {
         return GetStartingOffset() + "";
      } else {
         this.SetStartingOffset (request.GetLongValue());
      }
    }
    else if (request.Matches("markastext"))
    {
      if (request.IsQuery()) {
         return GetMarkAsText() + "";
      } else {
         this.SetMarkAsText (request.GetBool());
      }
    }
    else if (request.Matches("writetoprogressevent"))
    {
      // The option name writetoprogressevent maps to the streaming setting read through
      // IsStreamingEnabled and SetStreaming.
      if (request.IsQuery()) {
         return IsStreamingEnabled() + "";
      } else {
         this.SetStreaming (request.GetBool());
      }
    }
    else if (request.Matches("enablestreamingencryption"))
    {
      if (request.IsQuery()) {
         return GetEnableStreamingEncryption() + "";
      } else {
         this.SetEnableStreamingEncryption (request.GetBool());
      }
    }
    else if (request.Matches("aesgenerateuniquekeys"))
    {
      if (request.IsQuery()) {
         return GetAesGenerateUniqueKeys() + "";
      } else {
         this.SetAesGenerateUniqueKeys (request.GetBool());
      }
    }
    else if (request.Matches("ignoreversion"))
    {
      if (request.IsQuery()) {
         return ignoreVersion + "";
      } else {
         this.ignoreVersion = request.GetBool();
      }
    }
    else if (request.Matches("Files.CompressionLevel"))
    {
      // Files.* options address the entry at request.GetIndex(). A query reads that entry's value,
      // and any other request writes to it.
      if (request.IsQuery() && (request.GetIndex() < this.Entries.GetCount()))
      {
           return ((ArchiveEntry)this.Entries.GetItem(request.GetIndex())).GetChecksum () + "";
      }
      else
      {
           ((ArchiveEntry)this.Entries.GetItem(request.GetIndex())).SetChecksum (request.GetInt());
      }
    }
    else if (request.Matches("Files.Salt"))
    {
      if (request.IsQuery() && (request.GetIndex() < this.Entries.GetCount()))
      {
           byte[] bytes;
           bytes=((ArchiveEntry)this.Entries.GetItem(request.GetIndex())).GetExtraBytes ();
           // The salt is stored as bytes. It passes through TransformBytes with 8 on set and
           // TransformBytesNoFlag with 8 on query, and is exchanged as a Latin-1 string.
           return CodecUtilities.DecodeLatin1Bytes (CodecUtilities.TransformBytesNoFlag (8,bytes));
      }
      else
      {
           byte[] salt;
           salt=CodecUtilities.TransformBytes (8,CodecUtilities.EncodeLatin1Bytes(request.GetValue()));
           ((ArchiveEntry)this.Entries.GetItem(request.GetIndex())).SetExtraBytes (salt);
      }
    }
    else if (request.Matches("UseFileModifiedByte"))
    {
      if (request.IsQuery()) {
         return useFileModifiedByte + "";
      } else {
         this.useFileModifiedByte = request.GetBool();
      }
    }
    else if (request.Matches("InheritPermissions"))
    {
      if (request.IsQuery()) {
         return inheritPermissions + "";
      } else {
         this.inheritPermissions = request.GetBool();
      }
    }
    else if (request.Matches("CompressionMethod"))
    {
      if (request.IsQuery()) {
         return GetCompressionMethod() + "";
      } else {
         this.SetCompressionMethod (request.GetInt());
      }
    }
    else if (request.Matches("SubAllocSize"))
    {
      if (request.IsQuery()) {
         return GetSubAllocSize() + "";
      } else {
         this.SetSubAllocSize (request.GetInt());
      }
    }
    else if (request.Matches("MaximumModelOrder"))
    {
      if (request.IsQuery()) {
         return GetMaximumModelOrder() + "";
      } else {
         this.SetMaximumModelOrder (request.GetInt());
      }
    }
    else if (request.Matches("BlockSize"))
    {
      if (request.IsQuery()) {
         return blockSize + "";
      } else {
         this.blockSize = request.GetInt();
      }
    }
    else if (request.Matches("CloseArchiveAfterCompress"))
    {
      if (request.IsQuery()) {
         return GetCloseArchiveAfterCompress() + "";
      } else {
         this.SetCloseArchiveAfterCompress(request.GetBool());
      }
    }
    else if (request.Matches("Files.FileHash"))
    {
      // Query-only: a set request, or an index past the entry count, falls through and returns "".
      if (request.IsQuery() && (request.GetIndex() < Entries.GetCount()))
      {
           return ((ArchiveEntry)this.Entries.GetItem(request.GetIndex())).GetDeviceString ();
      }
    }
    else if (request.Matches("forceZip64Format"))
    {
      if (request.IsQuery()) {
         return forceZip64 + "";
      } else {
         this.forceZip64 = request.GetBool();
      }
    }
    else if (request.Matches("usePlatformCompressionApi"))
    {
      if (request.IsQuery()) {
         return usePlatformCompressionApi + "";
      } else {
         this.usePlatformCompressionApi = request.GetBool();
      }
    }
    else if (request.Matches("EnableDeleteFileEvents"))
    {
      if (request.IsQuery()) {
         return enableDeleteFileEvents + "";
      } else {
         this.enableDeleteFileEvents = request.GetBool();
      }
    }
    else if (request.Matches("VerifyPassword"))
    {
      // Query-only. A negative index checks every encrypted entry; otherwise only the entry at
      // that position is checked.
      if (request.IsQuery()) {
         int index = request.GetIndex();
         return CheckPasswords(index) + "";
      } 
    }
    else if (request.Matches("UseIBM437AsDefaultEncoding"))
    {
      if (request.IsQuery())
      {
        return useIbm437 + "";
      }
      else
      {
         this.useIbm437 = request.GetBool();
      }
    } else {
        return base.ApplyOption(request);
    }

    return "";
   }

   /// <summary>
   /// Reads the whole content in BufferSize chunks into a ByteBuffer2 until Read returns -1, then
   /// returns its value. The file is opened and closed here when no stream is given. A given stream
   /// is rewound afterwards so CreateEntryWriter can read it again for writing.
   /// </summary>
   private long ComputeCrc (String file, StreamAdapter stm)
   {
      if (stm == null)
      {
         FileReadStream reader;
         reader = new FileReadStream(file);
         byte[] buffer = new byte[ArchiveComponent3.BufferSize];
         int br=0;
         ByteBuffer2 zc;
         zc=new ByteBuffer2();
         while ((br=reader.Read(buffer,0,ArchiveComponent3.BufferSize)) != -1)
         {
            zc.Update(buffer,0,br);
         }
         reader.Close();
         return zc.GetValue();
      }
      else
      {
         long cp = 0; // bytes processed so far
         byte[] buffer = new byte[ArchiveComponent3.BufferSize];
         int count;
         ByteBuffer2 zc;
         zc=new ByteBuffer2();
         while ((count = stm.Read(buffer, 0, ArchiveComponent3.BufferSize)) != -1)
         {
            cp += count;
            zc.Update(buffer, 0, count);
         }
         // Seeks back by the number of bytes consumed. For example, after reading 10,000 bytes the
         // call is Seek(-10000), which returns the stream to where it stood before hashing.
         stm.Seek(-cp);
         if (!(stm.CanSeek()))
         {
            throw new MailException(106,"The input stream does not support seeking. Please use a stream that supports seeking.");
         }
         return zc.GetValue();
      }
   }


   /// <summary>
   /// Writes one entry: fills a ZipEntryData and registers it with output, copies the content
   /// through output in chunks with an optional file hash, and calls Start. Directory entries are
   /// registered without data and returned without Start. It returns null when the run was aborted,
   /// so callers check Aborted before using the result.
   /// </summary>
   public ZipEntryData CreateEntryWriter(String name, String path, int attributes, String comment, StreamAdapter stream, long modified, ICommandBuffer output, int strength, 
                    String entryPassword, bool uniqueKeys, int level, bool readFile, byte[] salt)
   {
     // Progress is reported after each chunk only for these two writer types.
     bool flg = false;
     if (output is ZipOutputAdapter || output is ZipFileWriter)
     {
       flg = true;
     }
      ZipEntryData entry = new ZipEntryData(name);
      // The supplied timestamp is used when content comes from a stream or when the file is not
      // read. Otherwise the file's own last-modified time is used.
      if (stream != null || !readFile)
      {
        entry.SetLastModifiedTicks(modified);
      }
      else
      {
        entry.SetLastModifiedTicks((new FilePath(path)).LastModified());
      }
      entry.SetAttributes(attributes);
      entry.SetComment(comment);
      entry.SetTextFile(GetMarkAsText());
      // A path that is a directory, or attribute bit 4 (value 16), marks a folder. It is stored
      // with method 0, version 10, offset 0 and size 0.
      if ((IsDirectory(path)) || ((attributes & (1 << 4)) == (1 << 4))) // folder entry
      {
        entry.SetCompressionMethod(0);
        entry.SetVersionBase (10);
        entry.SetOffset(0L);
        entry.SetUncompressedSize(0L);
        output.Register(entry);
      }
      else
      {
         // A negative level means the component-wide CompressionLevel applies.
         if(level < 0)
         {
            level = CompressionLevel;
         }
         entry.SetCompressionLevel(level);
         // Level 0 always stores the data with method 0, whatever compressionMethod says. For
         // example, level 0 with compressionMethod 2 still gives method 0.
         if(level == 0)
         {
            entry.SetCompressionMethod (0);
            entry.SetVersionBase (10);
         }
         else
         {
            switch (this.compressionMethod)
            {
            case 0: 
               entry.SetCompressionMethod(8);
               // Only the method-0 path (id 8) passes the level to the writer, and it does so
               // before Register.
               output.WriteInt(level);
               break;
            case 1: 
               entry.SetCompressionMethod (98);
               break;
            case 2: 
               entry.SetCompressionMethod(12);
               break;
            }
         }
         // Encryption applies when either password is set, and the archive password takes
         // precedence. With archive password "a" and entry password "b", "a" is used along with
         // AesGenerateUniqueKeys and encryptionStrength. With no archive password, "b" is used
         // along with the uniqueKeys and strength arguments.
         if ((!this.password.Equals("")) || (!entryPassword.Equals("")))
         {
           entry.SetPassword(this.EncodingName);
           entry.SetEncodedPassword((this.password.Equals("")) ? entryPassword : this.password);
           entry.SetEncrypted(true);
           entry.SetDirectory((this.password.Equals("")) ? uniqueKeys : this.AesGenerateUniqueKeys);
           entry.SetPasswordVerifier(salt);
           strength = (this.password.Equals("")) ? strength : this.encryptionStrength;
           // Strength 0 takes the non-AES branch. Either ComputeCrc's result is stored in the
           // compressed-size slot before any data is written, or, with useFileModifiedByte, the
           // entry is marked streamed and nothing is computed up front.
           if (strength == 0)
           {
             if (!this.useFileModifiedByte)
             {
               entry.SetCompressedSize(this.ComputeCrc (path,stream));
             }
             else
             {
               entry.SetStreamed(true);
             }
           }
           else
           {
             entry.SetAesStrength(strength);
           }
         }
         // The 4,200,000,000-byte limit sits below 2^32 (4,294,967,296). Content larger than that,
         // or forceZip64, switches the entry to Zip64 before it is registered.
         if ((stream != null && stream.BaseStream.Length>4200000000L) || (new FilePath(path).Length>4200000000L))
         {
           entry.SetZip64Enabled(true);
         }
         if (this.forceZip64)
         {
           entry.SetZip64Enabled(true);
         }
         output.Register(entry);
         // The file is opened here only when no stream was given and readFile is true. The finally
         // block below closes the stream whether the caller supplied it or it was opened here.
         if (stream == null && readFile)
         {
            stream = new FileReadStream(path);
         }
         if (stream != null)
         {
            // Hashing is optional and uses the algorithm named by GetFileHashAlgorithm. A name
            // CryptoHelper rejects with InvalidPaddingException becomes error 300.
            HashAlgorithm ha=null;
            if (!(CodecUtilities.IsNullOrEmpty(GetFileHashAlgorithm())))
            {
               try
               {
                  ha = CryptoHelper.CreateHashAlgorithm(GetFileHashAlgorithm());
               }
               catch (InvalidPaddingException)
               {
                  throw new MailException(300,"Not supported hash algorithm:"+GetFileHashAlgorithm());
               }
            }

            byte[] buffer = new byte[ArchiveComponent3.BufferSize];
            int bytesRead = 0;
            try
            {
               byte[] outBuf = new byte[ArchiveComponent3.BufferSize];
               // Stops at end of stream or as soon as Aborted is set. Each chunk adds to
               // BytesProcessed, is hashed when there is data and an algorithm, and is then
               // written. WaitFor(0) runs between chunks.
               while ((bytesRead = stream.Read (buffer,0, ArchiveComponent3.BufferSize)) != -1 && !this.Aborted)
               {
                  this.BytesProcessed += bytesRead;
                  if (flg) 
                  {
                    this.ReportProgress (null, 0, ArchivePath, BytesProcessed);
                  }
                  if (bytesRead > 0 && ha != null)
                  {
                     try
                     {
                        ha.TransformBlock(buffer,0,bytesRead,outBuf,0);
                     }
                     catch (InvalidPaddingException excep)
                     {
                        throw new MailException(HashErrorCode,"Error computing hash:"+MailException.GetMessageText(excep));
                     }
                  }
                  output.WriteBytes(buffer, 0, bytesRead);
                  this.WaitFor(0);
               }
               if (ha != null)
               {
                  try
                  {
                     ha.TransformFinalBlock(EmptyBytes.Value,0,0);
                  }
                  catch (InvalidPaddingException excep)
                  {
                     throw new MailException(HashErrorCode,"Error computing hash:"+MailException.GetMessageText(excep));
                  }
                  // The finished digest is kept on the entry; ProcessEntry copies it to the
                  // caller's entry through SetDeviceNumbers.
                  entry.SetDefaultPayload(ha.Hash);
               }
            }
            finally
            {
               stream.Close();
            }
         }

         if (this.Aborted)
         {
           return null;
         }
         output.Start();
      }
      return entry;
   }

   /// <summary>
   /// Compresses entry index into output. Skip starts as CanReadFile's result and RequestWarning
   /// may change it. Arguments to CreateEntryWriter come from entry fields: user name as comment,
   /// entry kind as strength, link target as password, IsDirectoryEntry as uniqueKeys, checksum as
   /// level, IsEnabled as readFile and extra bytes as salt.
   /// </summary>
   protected internal virtual void ProcessEntry(int index, ICommandBuffer output)
   {
     bool[] skip = {this.CanReadFile((((TarEntry)Entries.GetItem(index)).GetSourcePath()), index)};
     this.RequestWarning(index, skip);
     if (skip[0])
     {
       return;
     }
     // A directory with no content stream takes its attribute flags from the file system before
     // they are read below.
     if((((TarEntry)Entries.GetItem(index)).GetContentStream() == null) && (this.IsDirectory((((TarEntry)Entries.GetItem(index)).GetSourcePath()))))
     {
       int occ = this.GetAttributeFlags(new FilePath((((TarEntry)Entries.GetItem(index)).GetSourcePath())), true);
       ((TarEntry)Entries.GetItem(index)).SetFileMode (occ);
     }
     int attributes = ((TarEntry)Entries.GetItem(index)).GetFileMode();
     String comment = ((TarEntry)Entries.GetItem(index)).GetLinkTarget();
     if(comment == null)
     {
        comment="";
     }
     // The entry password travels in a one-element array so the callback can replace it.
     string[] commentArr=new string[1];
     commentArr[0]=comment;
     this.RequestPasswordForEntry(index, commentArr);
     if (!comment.Equals(commentArr[0]))
     {
       comment = commentArr[0];
     }
     ZipEntryData entry = this.CreateEntryWriter (((TarEntry)Entries.GetItem(index)).GetEntryName(), ((TarEntry)Entries.GetItem(index)).GetSourcePath(), attributes,
            ((TarEntry)Entries.GetItem(index)).GetUserName(),
            ((TarEntry)Entries.GetItem(index)).GetContentStream(), DateTimeConverter.FromDateTimeTicks(((TarEntry)Entries.GetItem(index)).GetModifiedTime()),
            output,
            ((TarEntry)Entries.GetItem(index)).GetEntryKind(),
            comment, 
            ((TarEntry)Entries.GetItem(index)).IsDirectoryEntry(), 
            ((TarEntry)Entries.GetItem(index)).GetChecksum(),
            ((TarEntry)Entries.GetItem(index)).IsEnabled(),
            ((TarEntry)Entries.GetItem(index)).GetExtraBytes());
      // Results are copied back only when not aborted, since an aborted CreateEntryWriter returns
      // null.
      if (!this.Aborted)
      {
        ((TarEntry)Entries.GetItem(index)).SetUid (entry.GetCompressedSize());
        ((TarEntry)Entries.GetItem(index)).SetExplicitSize (entry.GetOffset());
        ((TarEntry)Entries.GetItem(index)).SetSize (entry.GetUncompressedSize());
        ((TarEntry)Entries.GetItem(index)).SetLink (true);
        ((TarEntry)Entries.GetItem(index)).SetDeviceNumbers (entry.GetDefaultPayload());
        this.NotifyStage (index);
      }
   }


   /* Public Methods */
   public bool ContainsEntry(String name)
   {
     // Linear scan using exact, case-sensitive string equality on entry names.
     for (int i = 0; i < this.Entries.GetCount(); i++)
     {
       if (((TarEntry)Entries.GetItem(i)).GetEntryName().Equals(name))
       {
         return true;
       }
     }
     return false;
   }

   /// <summary>
   /// Adds entries to an existing archive file. In-memory sources, streamed sources and an empty
   /// path are refused with error 121, and a missing file with error 119. A second component loads
   /// the current contents so name clashes can be found. Clashing names may be renamed, replaced or
   /// reported. The new entries are written through a ZipFileWriter opened on the same path, and
   /// BeginRun then reloads Entries from the result.
   /// </summary>
   public void AppendToArchive()
   {
      if (this.IsBusy())
      {
        ThrowError(125, "Component is busy.");
      }
      if ((this.memoryArchive != null) && (this.memoryArchive.Length>0))
      {
        this.ThrowError(121,"Append not supported for in-memory archives.");
      }
      else if (this.InputStream != null)
      {
         this.ThrowError(121,"Append not supported for streamed archives.");
      }
      else if (this.ArchivePath.Length==0)
      {
         this.ThrowError(121,"Append not supported for in-memory archives.");
      }
      else if (!(new FilePath(this.ArchivePath)).Exists())
      {
         this.ThrowError(119,"A valid archive filename must be specified.");
      }

      bool success = false;
      try {
         ArchiveComponent clone = new ArchiveComponent(this.Callbacks,new object());
         clone.SetInheritPermissions (this.GetInheritPermissions());
         clone.SetRecurse (this.GetRecurse());
         clone.SetArchivePath (this.GetArchivePath());
          if (this.IsBusy())
          {
            this.ThrowError(125, "Component is busy.");
          }
          if ((this.State == ArchiveComponent.StateReading) && (!this.Reader.IsModified()))
         {
            this.Reader = new ZipFileWriter(this.ArchivePath, this.CreateCompressor(), this.EncodingName, this.Callbacks);
            clone.LoadEntries(this.Reader);
         }
         else
         {
            this.State = ArchiveComponent.StateReading;
            this.Reader = new ZipFileWriter(this.ArchivePath, this.CreateCompressor(), this.EncodingName, this.Callbacks);
            clone.LoadEntries(this.Reader);
         }
         bool[] shouldAdd = new bool[this.Entries.GetCount()];
         bool[] shouldDelete = new bool[this.Reader.EntryCount];
         bool shouldDel = false;
         int added = 0;
         this.TotalSize=0;
         this.BytesProcessed=0;
         // Only entries for which IsEntrySelected returns false are considered here. shouldAdd
         // marks which of them are written in the second pass.
         for (int idx = 0; idx < this.Entries.GetCount(); idx++)
            {
               shouldAdd[idx] = false;
               if (!this.IsEntrySelected(idx))
               {
                  TarEntry item = (TarEntry)Entries.GetItem(idx);
                  bool vr;
                  // An entry with no link flag, no source path and no stream has no data source.
                  // It is marked not enabled, which becomes readFile false and so reads nothing. A
                  // name ending in / or \ gets the folder bit, and a zero timestamp becomes the
                  // current time.
                  if (!item.IsLink() && CodecUtilities.IsNullOrEmpty(item.GetSourcePath()) && item.GetContentStream()==null)
                  {
                     item.SetEnabled(false);
                     if (item.GetEntryName().EndsWith("/", StringComparison.Ordinal) || item.GetEntryName().EndsWith("\\", StringComparison.Ordinal))
                     {
                        item.SetFileMode(item.GetFileMode() | (1 << 4));
                     }
                     if (item.GetModifiedTime() == 0)
                     {
                        long tt=ArrayUtil.CurrentTimeMillis();
                        tt=DateTimeConverter.ToDateTimeTicks(tt);
                        item.SetModifiedTime(tt);
                     }
                  }
                  else
                  {
                     item.SetEnabled(true);
                  }
                  vr = !item.IsEnabled();
                  // For an unlinked entry that fails CanReadFile, a name not in the archive is
                  // added. On a clash, RequestConfirmation may rename it or confirm replacement
                  // (defaulting to ConfirmOverwrite), and otherwise error 133 is reported and the
                  // entry is left out.
                  if (!item.IsLink() && !this.CanReadFile((item.GetSourcePath()), idx))
                  {
                     if (!clone.ContainsEntry(item.GetEntryName()))
                     {
                        vr = true;
                     }
                     else
                     {
                        string oldFileName = item.GetEntryName();
                        string[] newFileName = {oldFileName};
                        bool[] shouldSkip = {this.ConfirmOverwrite};
                        this.RequestConfirmation(newFileName, shouldSkip);
                        bool adjusted = !oldFileName.Equals(newFileName[0]);
                        bool skip = shouldSkip[0];
                        if (skip || adjusted)
                        {
                          if (adjusted)
                          {
                            vr = true;
                            item.SetEntryName(newFileName[0]);
                          }
                          else if (skip)
                          {
                           vr =true;
                           // Replacing marks the first same-named existing entry for deletion, so
                           // the archive does not end up with two entries of that name.
                           for (int jdx =0; jdx < this.Reader.EntryCount; jdx++)
                           {
                              if (oldFileName.Equals(this.Reader.GetEntry(jdx).GetEntryName()))
                              {
                                 shouldDelete[jdx] = true;
                                 break;
                              }
                           }
                           shouldDel = true;
                          }
                        }
                     }
                     if (!vr)
                     {
                      this.ReportError ("File already exists in the archive.", 133, idx, item.GetEntryName());
                     }
                  }
                  // TotalSize counts stream length for streamed entries and GetSize otherwise. It
                  // is used for the Zip64 decision below.
                  if (vr)
                  {
                     shouldAdd[idx] = true;
                     if (item.GetContentStream() != null)
                     {
                     this.TotalSize += item.GetContentStream().BaseStream.Length;
                     }
                     else
                     {
                       this.TotalSize += item.GetSize();
                     }
                     added++;
                  }
               }
            }
         // Deletions happen first, and the writer is reopened on the rewritten file so appended
         // entries follow the remaining ones.
         if (shouldDel)
         {
           this.State = ArchiveComponent.StateWriting;
            this.Reader.RemoveEntries(shouldDelete, clone);
            this.CloseReader();
            this.Reader = new ZipFileWriter(this.ArchivePath, this.CreateCompressor(), this.EncodingName, this.Callbacks);
            this.State = ArchiveComponent.StateReading;
         }
         if (added>0)
         {
            ((ZipFileWriter)this.Reader).WriteText (this.GetArchiveComment());
            // The existing file size plus the data being added is checked against the same
            // 4,200,000,000-byte limit used per entry.
            if (new FilePath(this.ArchivePath).Length + this.TotalSize > 4200000000L)
            {
                ((ZipFileWriter)this.Reader).WriteFlag (true);
            }
            // The existing entry count plus the items being added is compared with 65534, and a
            // larger total enables Zip64.
            if (this.Reader.EntryCount + added > 65534)
            {
                ((ZipFileWriter)this.Reader).WriteFlag(true);
            }
            this.State = ArchiveComponent.StateWriting;
            // Each queued entry gets a second RequestWarning, which can still skip it. IsEnabled
            // becomes readFile, so entries with no data source write no content.
            for(int j = 0; j < this.Entries.GetCount(); j++)
            {
               if (shouldAdd[j])
               {
                 bool[] skip = {false};
                 this.RequestWarning (j, skip);
                  if (!skip[0])
                  {
                     TarEntry item=(TarEntry)Entries.GetItem(j);
                     int attributes = item.GetFileMode();
                     this.CreateEntryWriter (item.GetEntryName(), item.GetSourcePath(), attributes, "",
                          item.GetContentStream(), DateTimeConverter.FromDateTimeTicks(item.GetModifiedTime()),
                          (ZipFileWriter)this.Reader,
                          item.GetEntryKind(),
                          item.GetLinkTarget(), 
                          item.IsDirectoryEntry(), 
                          item.GetChecksum(),
                          item.IsEnabled(),
                          item.GetExtraBytes());
                     if (!this.Aborted)
                     {
                        item.SetLink (true);
                        this.NotifyStage (j);
                     }
                  }
                }
            }
            // An abort rolls back the writes on the file, and a normal finish calls Stop to
            // complete it.
            if(this.Aborted)
            {
             ((ZipFileWriter)this.Reader).Rollback();
            }
            else
            {
              ((ZipFileWriter)this.Reader).Stop ();
            }
         }
         this.CloseReader ();
         success = true;
         this.State=0;
         if (!this.Aborted)
         {
            // Reopening reloads Entries from the updated archive. On abort the reload is skipped
            // and the flag is cleared for the next operation.
            this.BeginRun();
         }
         this.Aborted = false;
      }
      catch(IOException exc) {
         this.ThrowWrapped(exc);
      }
      finally {
         // The State check keeps the reading state set inside BeginRun and resets anything else to
         // idle. The reader is closed only when the try block failed before its own close.
         if (this.State!=ArchiveComponent.StateReading)
         {
            this.State=0;
         }
         if (!success)
         {
            try
            {
               CloseReader ();
            }
            catch (IOException exc) {
               this.ThrowWrapped(exc);
            }
         }
      }
    }

   /// <summary>
   /// Removes the entries that match filter and do not match ExcludeFilter. BeginRun runs first so
   /// Entries is rebuilt from the reader and each index in shouldDelete refers to the same entry in
   /// Reader. In-memory archives are refused with error 122.
   /// </summary>
   public void DeleteFiles(String filter)
   {
     if (this.IsBusy())
     {
       this.ThrowError (125, "Component is busy.");
     }
     if ((memoryArchive != null) && (memoryArchive.Length > 0))
     {
       this.ThrowError(122, "Delete not supported for in-memory archives.");
     }

     try {
         this.BeginRun();
         Reader.Resume();
         State = ArchiveComponent.StateWriting;
         bool[] shouldDelete = new bool[this.Entries.GetCount()];
         for (int idx = 0; idx < this.Entries.GetCount() ; idx++)
         {
            shouldDelete[idx] = (this.MatchesAny(((TarEntry)Entries.GetItem(idx)).GetEntryName(), filter, false)) && (!this.MatchesAny(((TarEntry)Entries.GetItem(idx)).GetEntryName(), this.ExcludeFilter, false));
         }
         // The component is passed along with the flags. BeginRun then reloads Entries to reflect
         // the removal, unless the run was aborted.
         this.Reader.RemoveEntries(shouldDelete,this);
         this.State = ArchiveComponent.StateReading;
         if (!this.Aborted)
         {
            this.BeginRun();
         }
         this.Aborted = false;
     }
     catch(IOException exc) {
        this.ThrowWrapped(exc);
     }
    }

   /// <summary>
   /// Applies pending entry changes to the archive; it needs a prior scan (error 116) and refuses
   /// in-memory archives (error 122). Entries are copied before BeginRun, because LoadEntries
   /// clears Entries and would discard the caller's changes. CommitUpdates receives the
   /// filter-based delete flags together with that snapshot.
   /// </summary>
   public void UpdateFiles(String filter)
   {
     if (this.IsBusy())
     {
       this.ThrowError (125, "Component is busy.");
     }
     if ((memoryArchive != null) && (memoryArchive.Length > 0))
     {
         this.ThrowError(122, "Delete not supported for in-memory archives.");
     }
     if (!this.scanned)
       {
         this.ThrowError(116,"Please scan the archive first before updating.");
       }
     try {
         ObjectList snapshot = new ObjectList();
         for (int i = 0; i < this.Entries.GetCount(); i++)
         {
           try
           {
             // An entry whose Clone throws is kept as the same object rather than a copy.
             snapshot.Add(((TarEntry)Entries.GetItem(i)).Clone());
           }
           catch (Exception ex)
           {
                snapshot.Add((TarEntry)Entries.GetItem(i));
           }
         }

         this.BeginRun();
         Reader.Resume();
         State = ArchiveComponent.StateWriting;
         bool[] shouldDelete = new bool[this.Entries.GetCount()];
         for (int idx = 0; idx < this.Entries.GetCount() ; idx++)
         {
            shouldDelete[idx] = (this.MatchesAny(((TarEntry)Entries.GetItem(idx)).GetEntryName(), filter, false)) && (!this.MatchesAny(((TarEntry)Entries.GetItem(idx)).GetEntryName(), this.ExcludeFilter, false));
         }
         this.Reader.CommitUpdates(shouldDelete,snapshot,this);
         this.State=ArchiveComponent.StateReading;
         if (!this.Aborted)
         {
            this.BeginRun();
         }
         this.Aborted=false;
     }
     catch(IOException exc) {
        this.ThrowWrapped(exc);
     }
   }

   public void SetInputStream(StreamAdapter stream)
   {
     this.InputStream = stream;
   }

   public StreamAdapter GetInputStream() {
        return this.InputStream;
     }

   public void SetOutputStream(StreamAdapter stream)
   {
     this.OutputStream = stream;
   }

   /// <summary>
   /// The encoder matches compressionMethod: 1 gives PPMd with the model order and sub-allocation
   /// size, 2 gives the block-size transform encoder, and 0 or any other value gives LzCompressor.
   /// </summary>
   public EncoderBase CreateCompressor()
   {
     EncoderBase encoder;
     switch (this.compressionMethod)
     {
     case 0:
         encoder = new LzCompressor();
         break;
     case 1:
         encoder = new PpmdEncoder(this.GetMaximumModelOrder(),this.GetSubAllocSize());
         break;
     case 2:
         encoder = new TransformEncoder(blockSize);
         break;
     default:
         encoder = new LzCompressor();
         break;
     }
     return encoder;
   }

   /// <summary>
   /// Writes the selected entries. In PhaseIdle it first calls TryPrepareOutput, returning at once
   /// if that fails, then opens a writer and writes the header values. In PhaseOpen it only calls
   /// PrepareSelection and reuses ActiveWriter. Every entry with its SelectedFlags bit set goes to
   /// ProcessEntry until an abort.
   /// </summary>
   public override void Initialize()
   {
      try
      {
        if (this.compressPhase == ArchiveComponent.PhaseIdle)
        {
          if (!(this.TryPrepareOutput()))
          {
            return;
          }
          this.State = ArchiveComponent.StateWriting;
          FilePath fobj = (this.ArchivePath.Equals("")) ? null : new FilePath(this.ArchivePath);
          EncoderBase compressor;
          compressor = CreateCompressor();
          // Writer choice: an OutputStream goes to ZipOutputStream, with this component as
          // listener only when streaming. Streaming without a path gives a ZipOutputStream with no
          // target. Streaming with a path wraps the file in a FileSource. Otherwise the file is
          // opened in "rw" mode under ZipOutputAdapter.
          if ((this.StreamingEnabled) && (this.OutputStream != null))
          {
            ActiveWriter = new ZipOutputStream(this.OutputStream, compressor, this.EncodingName, this);
          }
          else if (this.OutputStream != null) {
            ActiveWriter = new ZipOutputStream(this.OutputStream, compressor, this.EncodingName,null);
          }
          else if ((this.StreamingEnabled) && (fobj == null))
          {
            ActiveWriter = new ZipOutputStream(null, compressor, this.EncodingName, this);
          }
          else if (this.StreamingEnabled)
          {
            ActiveWriter = new ZipOutputStream(new FileSource(fobj), compressor, this.EncodingName, this);
          }
          else {
            ActiveWriter = new ZipOutputAdapter(new FileStreamOpener(fobj, "rw"), compressor, this.EncodingName);
          }
          ActiveWriter.WriteLong (GetStartingOffset());
          ActiveWriter.SetEnabled (true);
          ActiveWriter.WriteText (this.ArchiveComment);
          // Zip64 is enabled for content over 4,200,000,000 bytes, when forced, or when there are
          // 65,534 or more entries.
          if((this.TotalSize > 4200000000L) || this.forceZip64)
          {
            ActiveWriter.WriteFlag (true);
          }
          if (this.Entries.GetCount() >= 65534)
          {
            ActiveWriter.WriteFlag (true);
          }
          if (!(this.password.Equals("")))
          {
             // An archive password combined with streaming or an OutputStream needs
             // EnableStreamingEncryption, otherwise error 106 is thrown. The writer is already
             // open by then, and the catch block closes it.
             if ((this.StreamingEnabled) || (this.OutputStream != null))
             {
                if (!(this.EnableStreamingEncryption))
                {
                  this.ThrowError (106, "Streaming not supported while encrypting zip files.");
                }
             }
          }
          if (!(this.GetCloseArchiveAfterCompress()))
          {
            this.compressPhase = ArchiveComponent.PhaseOpen;
          }
        }
        else {
          PrepareSelection();
        }
        for (int i = 0 ; i < this.Entries.GetCount() ; i++)
        {
          if (this.SelectedFlags[i] && !this.Aborted)
          {
             this.ProcessEntry(i, ActiveWriter);
          }
       }

       if (this.GetCloseArchiveAfterCompress())
       {
           if (!this.Aborted) {
                ActiveWriter.Stop();
           }
           // A caller-supplied OutputStream stays open unless CloseStreamAfterCompress is set; a
           // writer the component opened on its own target is always closed.
           if ((OutputStream == null) || CloseStreamAfterCompress) {
                   ActiveWriter.Close();
            }
           ActiveWriter = null;
           this.compressPhase = ArchiveComponent.PhaseIdle;
         }
      }
      catch(Exception exc)
      {
          // Any failure returns to PhaseIdle, so the next call builds a new writer. Errors from
          // closing are ignored so the original exception is the one reported.
          this.compressPhase = ArchiveComponent.PhaseIdle;
          try {
            if ((OutputStream == null) || CloseStreamAfterCompress) {
                if (ActiveWriter != null) {
                    ActiveWriter.Close();
                }
            }


          } catch (Exception ie) {
          }
       this.State = 0;
       // IOExceptions are wrapped, MailExceptions pass through, and any other exception becomes
       // error 199 with its type name in the message.
       if (exc is IOException) {
      this.ThrowWrapped((IOException)exc);
    } else if (exc is MailException) {
      throw (MailException)exc;
    } else {
            string sName = exc.GetType().Name;
            string emsg = "Unknown exception type ("+sName+"): "+MailException.GetMessageText(exc);
      throw new MailException(UnknownErrorCode, emsg);
    }
      }
      this.State = 0;
      // On abort the partly written file at ArchivePath is deleted, ignoring failures, and all
      // settings are reset.
      if (this.Aborted)
      {
        try {
            new FilePath(this.ArchivePath).Delete();
        } catch (Exception exc) {
        }
        this.Reset();
      }
   }

   /// <summary>
   /// A non-empty EncodingName wins. Otherwise "IBM437" is used when useIbm437 is set, and the
   /// empty EncodingName is returned when it is not.
   /// </summary>
   private String GetArchiveEncoding()
   {
     if (!(CodecUtilities.IsNullOrEmpty(this.EncodingName)))
     {
       return this.EncodingName;
     }
     if (this.useIbm437)
     {
       return "IBM437";
     }
     return this.EncodingName;
   }

   /// <summary>
   /// Clears and rebuilds Entries with one entry per archive entry at the same index. The code
   /// relies on this for Reader.GetEntry(index) in extraction and deletion. Names are normalized
   /// and separators converted, and U+00A0 is replaced by 'á' in both. Each entry gets the archive
   /// password as its link target, and its link flag is set.
   /// </summary>
   private void LoadEntries(ZipArchiveFile archive)
   {
     this.Entries.Clear();
     for (int i = 0; i < archive.EntryCount ; i++)
     {
       ZipEntryData source = archive.GetEntry (i);
       this.AddNewEntry();
       ((TarEntry)Entries.GetItem(i)).SetModifiedTime (DateTimeConverter.ToDateTimeTicks(source.GetLastModifiedTicks ()));
       ((TarEntry)Entries.GetItem(i)).SetEntryName (this.NormalizeEntryName(source.GetEntryName()).Replace ('\u00A0','á'));
       ((TarEntry)Entries.GetItem(i)).SetSourcePath (this.ConvertSeparators(source.GetEntryName()).Replace ('\u00A0','á'));
       ((TarEntry)Entries.GetItem(i)).SetExplicitSize (source.GetOffset());
       ((TarEntry)Entries.GetItem(i)).SetSize (source.GetUncompressedSize());
       ((TarEntry)Entries.GetItem(i)).SetFileMode (source.GetAttributes());
       ((TarEntry)Entries.GetItem(i)).SetUserName (source.GetComment());
       ((TarEntry)Entries.GetItem(i)).SetLinkTarget (password);
       ((TarEntry)Entries.GetItem(i)).SetStreamed (source.IsEncrypted());
       ((TarEntry)Entries.GetItem(i)).SetUid (source.GetCompressedSize());
       ((TarEntry)Entries.GetItem(i)).SetEntryKind ((source.IsEncryptionActive()) ? source.GetEncryptionStrength() : 0);
       ((TarEntry)Entries.GetItem(i)).SetLink (true);
     }
     this.ArchiveComment = archive.Comment;
     this.scanned = true;
   }
   /// <summary>
   /// Opens the reader on one source, in this order: InputStream, then ArchivePath when no memory
   /// bytes are loaded (error 119 if it is empty), then the memory bytes. It then loads entries and
   /// suspends the reader. On any failure Entries is cleared and state is reset before the
   /// exception is rethrown wrapped.
   /// </summary>
   public override void BeginRun()
   {
      if (this.IsBusy()) {
          this.ThrowError(125, "Component is busy.");
      }

      State = StateReading;
      try  {
         if (Reader != null) {
             CloseReader();
         }
         if (InputStream!=null)
         {
            Reader = new ZipArchiveFile(InputStream, GetArchiveEncoding(), Callbacks, ignoreVersion);
         }
         else if (memoryArchive==null || memoryArchive.Length==0)
         {
            if (this.ArchivePath.Equals(""))
            {
              this.ThrowError(119,"A valid archive filename must be specified.");
            }
            this.Reader = new ZipArchiveFile(this.ArchivePath, GetArchiveEncoding(), this.Callbacks, this.ignoreVersion);
         }
         else
         {
            this.Reader = new ZipArchiveFile(this.memoryArchive, GetArchiveEncoding(), this.Callbacks, this.ignoreVersion);
         }
         if (this.readCentralDirectory)
         {
             this.Reader.ReadCentralDirectory();
         }
         this.Reader.SetSkipChecks(this.usePlatformCompressionApi);
         this.LoadEntries(this.Reader);
         this.Reader.BeginSuspend();
     } catch (Exception exc) {
        this.Entries.Clear();
       this.ResetState();
        this.ThrowWrapped(exc);
     }
   }

   /// <summary>
   /// Hands the entry's password to the reader before it is read. An empty password leaves the
   /// reader with the one it already had.
   /// </summary>
   protected internal override void OnEntryStart(int index)
   {
      String pcs=((TarEntry)Entries.GetItem(index)).GetLinkTarget();
      if (!pcs.Equals(""))
      {
         Reader.SetPassword(EncodePassword(pcs));
      }
   }

   /// <summary>
   /// Resume and BeginSuspend pair around each run, so the reader is active only while entries are
   /// being processed.
   /// </summary>
   protected internal override void ResetState3()
   {
      Reader.Resume();
   }

   protected internal override void FinishRun()
   {
      Reader.BeginSuspend();
   }

   /// <summary>
   /// Ends suspension but keeps the Reader reference. BeginRun calls this before replacing the
   /// reader.
   /// </summary>
   protected internal void CloseReader()
   {
      if (Reader != null) {
         Reader.EndSuspend();
      }
   }

   /// <summary>
   /// Checks whether BasePath plus the entry path stays under BasePath's directory. Appending "_"
   /// before taking the directory name keeps a trailing separator meaningful. For example, BasePath
   /// "/data/out/" gives root "/data/out/", so "a/b.txt" resolves to "/data/out/a/b.txt" and
   /// passes, while "../etc/x" resolves to "/data/etc/x" and fails. The check is ordinal, so case
   /// must match.
   /// </summary>
   private bool IsInsideBasePath(String relativePath)
   {
     String root = Path.GetDirectoryName(Path.GetFullPath(BasePath + "_"));
     if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
     {
       root += Path.DirectorySeparatorChar;
     }
     String target = Path.GetFullPath(BasePath + relativePath);
     // A target that equals the root without its trailing separator also passes, so paths that
     // resolve to the folder itself are accepted.
     return target.StartsWith(root, StringComparison.Ordinal) ||
            (target + Path.DirectorySeparatorChar).Equals(root, StringComparison.Ordinal);
   }

   /// <summary>
   /// Extracts one entry. When writing to files, any path leaving BasePath is rejected with error
   /// 113. Entries with attribute bit 4 only have their directories created; other entries go
   /// through ExtractFile and then get their stored attributes applied. Error 105 asks the callback
   /// for a password, and an empty answer rethrows. Otherwise the new password is stored and loaded
   /// into the reader, and extraction retries, repeating for as long as the callback keeps
   /// returning non-empty passwords that fail the same way.
   /// </summary>
   protected internal override void ProcessEntry(int index)
   {
     try {
       String entryPath = ((TarEntry)Entries.GetItem(index)).GetSourcePath();
       if (WriteToFile && entryPath != null && entryPath.Length > 0 && !this.IsInsideBasePath(entryPath))
       {
         this.ThrowError(113, "Entry path points outside the extraction folder: " + entryPath);
       }
       if ((Reader.GetEntry(index).GetAttributes() & (1<<4)) != 0)
       {
         // file is a directory actually
         if ((((TarEntry)Entries.GetItem(index)).GetSourcePath().Length > 0) && WriteToFile)
         {
           String dirToExtract = BasePath + (((TarEntry)Entries.GetItem(index)).GetSourcePath());
           if ((!new FilePath(dirToExtract).Exists()) &&
               (!new FilePath(dirToExtract).CreateDirectories()
               ))
           {
             this.ThrowError(113,
                             "Failed to create necessary directories.");
           }
         }
       }
       else if (ExtractFile ((((TarEntry)Entries.GetItem(index)).GetSourcePath()),
                        (((TarEntry)Entries.GetItem(index)).GetEntryName()),
                        Reader.GetInputStream(index), Reader.GetEntry(index).GetLastModifiedTicks(), index))
       {
         if (!Aborted)
         {
            if (WriteToFile && !((((TarEntry)Entries.GetItem(index)).GetSourcePath()).Equals("")))
            {
              this.SetFileAttributes (new FilePath(BasePath + (((TarEntry)Entries.GetItem(index)).GetSourcePath()))
                       ,((TarEntry)Entries.GetItem(index)).GetFileMode());
            }
         }
       }
     } catch (IOException exc) {
        this.ThrowWrapped(exc);
     } catch (MailException ex) {
       if (ex.ErrorCode() == 105)
       {
         String[] swap = {""};
         this.RequestPasswordForEntry (index, swap);
         if (swap[0].Length == 0)
         {
           throw ex;
         }
         ((TarEntry)Entries.GetItem(index)).SetLinkTarget (swap[0]);
         this.OnEntryStart (index);
         this.ProcessEntry (index);
       }
       else
       {
         throw ex;
       }
     }
   }

   /// <summary>
   /// Releases the reader at the end of an operation, if one was opened.
   /// </summary>
   protected internal override void FinishOperation()
   {
     if (this.Reader != null)
     {
       this.CloseReader ();
     }
   }

   /// <summary>
   /// Goes through SetPassword2, so every existing entry's password is also cleared. scanned is set
   /// to false, which makes UpdateFiles require a new scan.
   /// </summary>
   public override void Reset() {
      base.Reset();

      SetPassword2("");
      SetArchiveComment("");
      SetMarkAsText(false);
      this.startingOffset = 0;
      this.scanned = false;
      this.usePlatformCompressionApi = false;
      this.forceZip64 = false;
      this.enableDeleteFileEvents=false;
      this.compressPhase=ArchiveComponent.PhaseIdle;
   }

   /// <summary>
   /// Returns false as soon as one checked encrypted entry cannot be opened; unencrypted entries
   /// always pass. For example, index 2 checks only the third entry, and -1 checks all of them.
   /// Errors outside the per-entry open are swallowed, leaving the result true. The reader is
   /// suspended again on every path.
   /// </summary>
   public bool CheckPasswords(int index)
   {
     bool retval = true;

     if (!this.scanned)
     {
       this.BeginRun();
     }
     try
     {
         this.Reader.Resume();
         for (int i = 0; i < this.Reader.Entries.Length; i++)
         {
            if ((index < 0)||(index == i))
            {
               ZipEntryData curEntry = this.Reader.Entries[i];
               this.OnEntryStart(i);
               if (curEntry.IsEncrypted())
               {
                 StreamAdapter stm = null;
                 try
                 {
                    stm = this.Reader.GetInputStream(i);
                 }
                 catch (Exception ex)
                 {
                    retval = false;
                    break;
                 }
                 finally 
                 {
                     if (stm != null){
                         try
                         {
                             stm.Close();
                         }
                         catch (Exception ex) { }
                     }
                 }
               }
            }
         }
     }
     catch (Exception ex) {
     }
     finally
     {
         try
         {
            this.Reader.BeginSuspend();
         }
         catch (Exception ex1) {}
     }

     return retval;
   }

   /// <summary>
   /// The callback may replace comment[0]. With no IBatchEvents callbacks the array is returned
   /// unchanged, so callers keep their current value.
   /// </summary>
   public void RequestPasswordForEntry(int index, String[] comment)  {
       if ((Callbacks != null) && (Callbacks is IBatchEvents))
       {
           ((IBatchEvents)Callbacks).FireBatchResult(index, comment);
       }
   }
}
}
