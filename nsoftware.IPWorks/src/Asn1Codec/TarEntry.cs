/*
 * Holds the fields of one tar entry (name, source file or stream, size, type, owner, link target,
 * mode and content) for code that reads or writes tar headers. Permissions are stored as an 8-byte
 * ASCII mode field, and every constructor sets it to 644. Size comes from the size field when an
 * explicit size has been set, and otherwise from the source file's length. Content bytes, when
 * present, are read through a cached stream in place of the source stream.
 */
using System;

using Support;

#pragma warning disable CS0659
#pragma warning disable CS0169
#pragma warning disable CS0219
#pragma warning disable CS0414
#pragma warning disable CS1591

namespace Asn1Codec {
	internal class TarEntry : CloneableBase {
		public const int KindRegularFile = 0;
		public const int KindHardLink = 1;
		public const int KindSymbolicLink = 2;
		public const int KindDirectory = 3;
		private bool isDirectory;
		private bool streamed;
		private int fileMode;
		private int entryKind;
		private long modifiedTime;
		private long uid;
		private byte[] modeField;
		private byte[] extraBytes;
		private StreamAdapter sourceStream;
		private StreamAdapter contentStream;
		private bool isLink;

		public static byte[] CreateModeField(byte[] e) {
			byte[] array = new byte[8];
			TarEntry.WriteModeField(e, array);
			return array;
		}

		/// <summary>
		/// Writes "0100" as ASCII digits, then the three permission digits, then a NUL terminator.
		/// </summary>
		public static void WriteModeField(byte[] e, byte[] o) {
			o[0] = 48;
			o[1] = 49;
			o[2] = 48;
			o[3] = 48;
			o[4] = e[0];
			o[5] = e[1];
			o[6] = e[2];
			o[7] = 0;
		}

		private int checksum = -1;
		private string userName = "";
		private string entryName = "";
		private string sourcePath = "";
		private string groupName = "";
		private string linkTarget = "";
		private string magic = "";
		private long explicitSize = -1L;
		private long size = -1L;
		private byte[] content = PlatformInfo.NoBytes;
		private bool enabled = true;
		private byte[] deviceNumbers = PlatformInfo.NoBytes;

		public TarEntry(string e, string o) {
			entryName = e;
			sourcePath = o;
			SetModeFromOctal("644");
		}

		public TarEntry(string e, StreamAdapter o) {
			entryName = e;
			sourceStream = o;
			SetModeFromOctal("644");
		}

		public TarEntry(string e) {
			sourcePath = e;
			entryName = TarEntry.GetBaseName(e);
			SetModeFromOctal("644");
		}

		public TarEntry() {
			SetModeFromOctal("644");
		}

		public bool IsEnabled() {
			return enabled;
		}

		public bool IsLink() {
			return isLink;
		}

		public bool IsDirectoryEntry() {
			return isDirectory;
		}

		public int GetFileMode() {
			return fileMode;
		}

		public string GetUserName() {
			return userName;
		}

		public long GetModifiedTime() {
			return modifiedTime;
		}

		public string GetEntryName() {
			return entryName;
		}

		public long GetExplicitSize() {
			return explicitSize;
		}

		public int GetChecksum() {
			return checksum;
		}

		public long GetUid() {
			return uid;
		}

		public string GetSourcePath() {
			return sourcePath;
		}

		/// <summary>
		/// Any explicit size other than -1 makes this return the size field. Otherwise the source
		/// file's length is used, or -1 when the file does not exist.
		/// </summary>
		public long GetSize() {
			if (explicitSize != -1L) {
				return size;
			}
			if (new FilePath(sourcePath).FileExists()) {
				return new FilePath(sourcePath).Length;
			}
			return -1L;
		}

		public int GetEntryKind() {
			return entryKind;
		}

		public string GetGroupName() {
			return groupName;
		}

		public StreamAdapter GetSourceStream() {
			return sourceStream;
		}

		public string GetLinkTarget() {
			return linkTarget;
		}

		public bool IsStreamed() {
			return streamed;
		}

		public string GetModeString() {
			return CodecUtilities.DecodeUtf8Range(modeField, 4, 3);
		}

		public byte[] GetModeField() {
			return modeField;
		}

		public byte[] GetExtraBytes() {
			return extraBytes;
		}

		public string GetMagic() {
			return magic;
		}

		public byte[] GetContent() {
			return content;
		}

		public byte[] GetDeviceNumbers() {
			return deviceNumbers;
		}

		public void SetEnabled(bool e) {
			enabled = e;
		}

		public void SetLink(bool e) {
			isLink = e;
		}

		public void SetDirectory(bool e) {
			isDirectory = e;
		}

		public void SetFileMode(int e) {
			fileMode = e;
		}

		public void SetUserName(string e) {
			userName = e;
		}

		public void SetModifiedTime(long e) {
			modifiedTime = e;
		}

		public void SetEntryName(string e) {
			entryName = e;
		}

		public void SetExplicitSize(long e) {
			explicitSize = e;
		}

		public void SetChecksum(int e) {
			checksum = e;
		}

		public void SetUid(long e) {
			uid = e;
		}

		public void SetSourcePath(string e) {
			sourcePath = e;
		}

		public void SetSize(long e) {
			size = e;
		}

		/// <summary>
		/// Hard links clear the directory flag, while symbolic links and directories set it. A
		/// regular file leaves the flag as it was.
		/// </summary>
		public void SetEntryKind(int e) {
			entryKind = e;
			if (e == 1) {
				isDirectory = false;
			}
			if (e == 2) {
				isDirectory = true;
			}
			if (e == 3) {
				isDirectory = true;
			}
		}

		public void SetGroupName(string e) {
			groupName = e;
		}

		public void SetSourceStream(StreamAdapter e) {
			sourceStream = e;
		}

		public void SetLinkTarget(string e) {
			linkTarget = ((e == null) ? "" : e);
		}

		public void SetStreamed(bool e) {
			streamed = e;
		}

		public void SetModeField(byte[] e) {
			modeField = e;
		}

		/// <summary>
		/// Accepts exactly three ASCII digits from '0' to '7' (bytes 48..55) and raises code 129
		/// otherwise; "644" produces the field "0100644" plus NUL.
		/// </summary>
		public void SetModeFromOctal(string e) {
			byte[] array = CodecUtilities.EncodeUtf8Bytes(e);
			if (array.Length != 3) {
				throw new MailException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
			}
			for (int i = 0; i < 3; i++) {
				if (array[i] < 48 || array[i] > 55) {
					throw new MailException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
				}
			}
			modeField = TarEntry.CreateModeField(array);
		}

		public void SetExtraBytes(byte[] e) {
			extraBytes = e;
		}

		public void SetMagic(string e) {
			magic = e;
		}

		public void SetContent(byte[] e) {
			content = e;
		}

		public void SetContentRange(byte[] e, int o, int @as) {
			content = new byte[@as];
			ArrayUtil.Copy(e, o, content, 0, @as);
		}

		public void SetDeviceNumbers(byte[] e) {
			if (e != null) {
				deviceNumbers = e;
			}
		}

		public static string GetBaseName(string e) {
			int num = TarEntry.FindLastSeparator(e);
			if (num == -1) {
				return e;
			}
			return CodecUtilities.SubstringFrom(e, num + 1);
		}

		protected internal static int FindLastSeparator(string e) {
			int num = e.LastIndexOf('\\');
			return Math.Max(e.LastIndexOf('/'), num);
		}

		public string GetDeviceString() {
			return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.TransformBytesNoFlag(8, deviceNumbers));
		}

		/// <summary>
		/// The clone is shallow, so arrays and streams are shared with the original.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}

		/// <summary>
		/// With no content this falls back to the source stream. Otherwise one stream is created
		/// and cached, so later calls continue from where earlier reads stopped.
		/// </summary>
		internal StreamAdapter GetContentStream() {
			if (content == null || content.Length == 0) {
				return GetSourceStream();
			}
			if (contentStream == null) {
				contentStream = new ByteArrayStream(content);
			}
			return contentStream;
		}
	}
}
