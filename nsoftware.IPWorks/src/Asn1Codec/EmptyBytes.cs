using System;
using System.Text;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Common base of the components' internal objects. It holds the lock object that the object
	/// and its parts share, the options reached through Config, the last and the pending error,
	/// the charset of the object's text, and the dispose steps that subclasses hook into. Its
	/// static part holds shared byte constants and platform flags.
	/// </summary>
	internal class EmptyBytes : IDisposable
	{
		public static readonly byte[] Empty = new byte[0];
		public static readonly byte[] Value = Empty;
		public static readonly byte[] NoBytes = Empty;
		public static readonly byte[] CrLfCrLf = new byte[] { 13, 10, 13, 10 };
		public static readonly byte[] CrLf = new byte[] { 13, 10 };
		public static readonly byte[] CrLfBytes = CrLf;
		public static readonly byte[] LineFeed = new byte[] { 10 };

		/// <summary>
		/// Restricts the crypto code to FIPS-approved algorithms when set.
		/// </summary>
		public static bool FipsMode = false;
		public static bool UseFipsCompliantApi = false;
		/// <summary>
		/// Certificates come from the system store when true, from the internal provider when
		/// false. Off Windows only the internal provider exists.
		/// </summary>
		public static bool UseStoreProvider = IsWindowsPlatform();
		public static bool AllowSha1 = true;
		public static bool AllowDeprecatedPadding = true;
		public static bool AllowDeprecatedCiphers = true;
		public static bool NativeApiAvailable = IsWindowsPlatform();
		public static int RandomGeneratorKind = 1;
		public static string KnownCipherSuites = "*";
		/// <summary>
		/// The default provider choice handed to the cipher suite selection: none in particular.
		/// </summary>
		public static readonly object Default = null;

		protected internal const int DefaultBufferSizeValue = 65536;
		public const int CertificateError = 281;
		public const int ErrorNotSupported = 702;
		public const int NotImplementedCode = 702;
		public const int UnsupportedOperationCode = 473;
		public const int ErrorCannotOpenFile = 4;
		public const int ErrorOpenFile = 4;
		public const int ErrorFileOpen = 4;
		public const int ErrorOpeningFile = 4;
		public const int ErrorReadFile = 5;
		public const int ErrorFileRead = 5;
		public const int ErrorStreamRead = 5;
		public const int ErrorReadStream = 5;
		public const int ErrorFileWrite = 6;
		public const int ErrorCsrFailed = 303;
		public const int ErrorInterrupted = 114;
		public const int ConnectionRefusedCode = 10061;
		public const int FileErrorCode = ErrorFileOpen;
		public const int ConnectionClosedCode = 32000;
		public const int WriteErrorCode = 304;
		public const int WriteError = WriteErrorCode;
		public const int ErrorWrite = WriteErrorCode;
		public const int ReadErrorCode = 305;
		public const int ErrorRead = ReadErrorCode;
		public const int WarningCode = 142;
		/// <summary>
		/// The line terminator of protocol lines.
		/// </summary>
		public const string CrLfText = "\r\n";
		/// <summary>
		/// The default limit on the parts of a MIME message; -1 means no limit.
		/// </summary>
		public const int MaxParts = -1;

		/// <summary>
		/// The line break written between the lines of text the object formats.
		/// </summary>
		protected internal const string LineBreak = "\r\n";

		/// <summary>
		/// The line terminator for text lines sent by the object.
		/// </summary>
		protected internal readonly string LineTerminator = "\r\n";
		protected internal readonly int DefaultBufferSize = DefaultBufferSizeValue;
		protected internal readonly int CertificateRequiredError = CertificateError;

		protected internal object syncRoot;
		protected internal MailException lastError;
		protected internal MailException PendingError;
		protected internal bool isDisposed;
		protected internal int optionFlags;
		/// <summary>
		/// The step a session is in; subclasses give the values their meaning.
		/// </summary>
		protected internal int SessionState;
		/// <summary>
		/// The stream the object reads its input from, or null when the input is given as text.
		/// </summary>
		protected internal StreamAdapter InputStream;
		private readonly TextEncoder textEncoder = new TextEncoder();
		private bool instanceProvider;
		private bool guiAvailable;

		public EmptyBytes()
			: this(null)
		{
		}

		/// <summary>
		/// The object passed in becomes the lock object; without one the object makes its own.
		/// </summary>
		public EmptyBytes(object owner)
		{
			syncRoot = owner ?? new object();
		}

		public object SyncRoot
		{
			get { return syncRoot; }
		}

		public object GetSyncRoot()
		{
			return syncRoot;
		}

		/// <summary>
		/// Null keeps the current lock object, so locking always has an object to lock.
		/// </summary>
		public void SetSyncRoot(object value)
		{
			if (value != null)
			{
				AssignOwner(value);
			}
		}

		public virtual void AssignOwner(object owner)
		{
			if (owner != null)
			{
				syncRoot = owner;
			}
		}

		protected internal TextEncoder TextEncoder
		{
			get { return textEncoder; }
		}

		public string GetCharset()
		{
			return textEncoder.GetCharset();
		}

		public void SetCharset(string value)
		{
			textEncoder.SetCharset(value);
		}

		/// <summary>
		/// The charset used to turn the object's text properties into bytes and back.
		/// </summary>
		public virtual string GetEncoding()
		{
			return textEncoder.GetCharset();
		}

		public virtual int GetEncodingMode()
		{
			return textEncoder.GetMode();
		}

		/// <summary>
		/// Mode 1 selects ISO-2022-JP text; any other value selects plain mode 0.
		/// </summary>
		public virtual void SetEncodingMode(int value)
		{
			textEncoder.ApplyMode(value);
		}

		public bool Disposed
		{
			get { return isDisposed; }
		}

		/// <summary>
		/// Runs the dispose steps once: HandleInterruptRequest, Cleanup, then Release.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool disposing)
		{
			if (isDisposed)
			{
				return;
			}
			try
			{
				HandleInterruptRequest(disposing);
				Cleanup(disposing);
				Release(disposing);
			}
			finally
			{
				isDisposed = true;
			}
		}

		public virtual void HandleInterruptRequest(bool disposing)
		{
		}

		public virtual void Cleanup(bool disposing)
		{
		}

		public virtual void Release(bool disposing)
		{
		}

		public virtual void SetGuiAvailable(bool value)
		{
			guiAvailable = value;
		}

		public virtual bool GetGuiAvailable()
		{
			return guiAvailable;
		}

		/// <summary>
		/// Reads or writes one option given as "Name" or "Name=Value"; unknown names are left to
		/// the subclasses, which handle their own options in ApplyOption.
		/// </summary>
		public string Config(string request)
		{
			if (request == null)
			{
				request = "";
			}
			return ApplyOption(new PropertyRequest(request));
		}

		protected internal virtual string ApplyOption(PropertyRequest request)
		{
			return GetOrSetConfig(request);
		}

		protected internal virtual string GetOrSetConfig(PropertyRequest request)
		{
			return Config(request);
		}

		/// <summary>
		/// The last step of the option chain: a name that no subclass knows reads as "".
		/// </summary>
		protected internal virtual string Config(PropertyRequest request)
		{
			return "";
		}

		public MailException GetLastError()
		{
			return lastError;
		}

		public void SetLastError(MailException error)
		{
			lastError = error;
		}

		public MailException LastError
		{
			get { return lastError; }
		}

		public void ClearLastError()
		{
			lastError = null;
		}

		/// <summary>
		/// Throws the last error, if any.
		/// </summary>
		public void RethrowLastError()
		{
			if (lastError != null)
			{
				throw lastError;
			}
		}

		public void SetLastError(Exception error)
		{
			lastError = (error == null || error is MailException) ? (MailException) error : new MailException(error);
		}

		public MailException PendingException
		{
			get { return PendingError; }
		}

		public void SetPendingError(MailException error)
		{
			PendingError = error;
		}

		public void SetInput(StreamAdapter input)
		{
			InputStream = input;
		}

		/// <summary>
		/// Throws the pending error, if any, and clears it.
		/// </summary>
		public void ThrowPendingError()
		{
			MailException error = PendingError;
			if (error != null)
			{
				PendingError = null;
				throw error;
			}
		}

		/// <summary>
		/// Runs events that other threads left for the owning thread; the base object queues none.
		/// </summary>
		public virtual void ProcessPendingEvents()
		{
		}

		/// <summary>
		/// Reports an error raised while the object works, through OnStatus.
		/// </summary>
		public void RaiseError(MailException error)
		{
			if (error != null)
			{
				OnStatus(error.ErrorCode(), error.GetDescription());
			}
		}

		/// <summary>
		/// Reports a problem that does not stop the work, through OnWarning.
		/// </summary>
		public void RaiseWarning(MailException warning)
		{
			if (warning != null)
			{
				OnWarning(warning.ErrorCode(), warning.GetDescription());
			}
		}

		public void OnError(Exception error)
		{
			OnException(error);
		}

		/// <summary>
		/// An exception caught while the object works in the background; reported through OnStatus.
		/// </summary>
		public virtual void OnException(Exception error)
		{
			MailException e = error as MailException ?? new MailException(error);
			OnStatus(e.ErrorCode(), e.GetDescription());
		}

		/// <summary>
		/// Hands an error that an event handler raised on to the object's own error reporting.
		/// </summary>
		public void ReportError(MailException error)
		{
			if (error != null)
			{
				ReportError(error.ErrorCode(), error.GetDescription());
			}
		}

		public virtual void ReportError(int code, string description)
		{
		}

		public virtual void OnStatus(int code, string description)
		{
		}

		// Event hooks that the objects raise for their owner; the base object has no owner to
		// tell.
		public virtual void OnMessage(int code, string message)
		{
		}

		public virtual void OnWarning(int code, string message)
		{
		}

		/// <summary>
		/// A warning that a part (such as the XML reader) reports to the object that owns it.
		/// </summary>
		public virtual void ReportWarning(int code, string message)
		{
			OnWarning(code, message);
		}

		public virtual void NotifyError(int code, string description)
		{
		}

		public virtual void NotifyLogEvent(int level, string message)
		{
		}

		public virtual void FireError(int code, string description)
		{
		}

		/// <summary>
		/// The longest line the object accepts; 0 means no limit of its own.
		/// </summary>
		protected internal virtual int GetMaxLineLength3()
		{
			return 0;
		}

		public bool IsInternalProvider()
		{
			return instanceProvider || !UseStoreProvider;
		}

		/// <summary>
		/// Cipher suite names are checked strictly against the known list with the internal
		/// provider only.
		/// </summary>
		public bool GetSslStrictMode()
		{
			return IsInternalProvider();
		}

		/// <summary>
		/// The error a background step (such as a host name lookup) left for the waiting thread.
		/// </summary>
		protected internal MailException BackgroundError
		{
			get { return PendingError; }
			set { PendingError = value; }
		}

		public void SetInstanceProvider(bool value)
		{
			instanceProvider = value;
		}

		/// <summary>
		/// Shutdown on a listening socket fails off Windows, so it is skipped there.
		/// </summary>
		public static bool IsShutdownUnsupported()
		{
			return !IsWindowsPlatform();
		}

		/// <summary>
		/// True when a failed implicit bind may be left to Connect.
		/// </summary>
		public static bool MayDeferBind()
		{
			return true;
		}

		internal static bool IsWindowsPlatform()
		{
			PlatformID p = Environment.OSVersion.Platform;
			return p == PlatformID.Win32NT || p == PlatformID.Win32Windows || p == PlatformID.Win32S || p == PlatformID.WinCE;
		}

		internal static bool IsMonoRuntime()
		{
			return Type.GetType("Mono.Runtime") != null;
		}
	}
}

namespace Asn1Codec
{
	/// <summary>
	/// EmptyBytes.IsWindows as a property, beside the EmptyBytes.IsWindows() method.
	/// </summary>
	internal static class EmptyBytesPlatformProperties
	{
		extension(EmptyBytes)
		{
			public static bool IsWindows => EmptyBytes.IsWindowsPlatform();
		}

		// Inside PlatformInfo subclasses the name EmptyBytes is PlatformInfo.EmptyBytes, a byte
		// array, so the same facts are reachable from it too.
		extension(byte[] bytes)
		{
			public bool IsWindows => EmptyBytes.IsWindowsPlatform();
		}
	}
}

/// <summary>
/// EmptyBytes.IsWindows() and EmptyBytes.IsMono() as methods, on the type and on
/// PlatformInfo.EmptyBytes.
/// </summary>
internal static class EmptyBytesPlatformMethods
{
	extension(Asn1Codec.EmptyBytes)
	{
		public static bool IsWindows() => Asn1Codec.EmptyBytes.IsWindowsPlatform();

		public static bool IsMono() => Asn1Codec.EmptyBytes.IsMonoRuntime();
	}

	extension(byte[] bytes)
	{
		public bool IsWindows() => Asn1Codec.EmptyBytes.IsWindowsPlatform();

		public bool IsMono() => Asn1Codec.EmptyBytes.IsMonoRuntime();
	}
}
