/*
 * Thin static wrappers over .NET time, threading, DNS, socket, file and stream calls, plus an
 * Encoding that forwards every conversion to another encoding while controlling its byte-order
 * mark. The socket helpers turn a null socket or endpoint into 0 or "" instead of throwing. The
 * stream helpers fall back to a default encoding or a second length source when the first attempt
 * fails.
 */
namespace Asn1Codec
{

using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Support;

using System.Security.Cryptography;
using System.Threading;
using System.Text;
using System.Collections;

class SystemUtil {
	public static long GetUnixTimeMs() {
		// DateTime ticks are 100 ns, so subtracting the tick count of the Unix epoch and dividing
		// by 10000 gives milliseconds since that epoch.
		return (DateTime.UtcNow.Ticks-621355968000000000L)/10000;
	}
	public static void CopyBytes(byte[] src,int srcIdx,byte[] dst,int dstIdx,int len) {
		Array.Copy(src,srcIdx,dst,dstIdx,len);
	}
	public static Thread GetCurrentThread() {
		return Thread.CurrentThread;
	}
	/// <summary>
	/// Monitor.PulseAll and Monitor.Wait require the caller to hold the lock on the object, or they
	/// throw SynchronizationLockException.
	/// </summary>
	public static void PulseAll(Object objectToNotify) {
		Monitor.PulseAll(objectToNotify);
	}
	public static void WaitWithTimeout(Object objectToWaitOn, int timeout) {
		Monitor.Wait(objectToWaitOn,timeout);
	}
	public static void WaitIndefinitely(Object objectToWaitOn) {
		Monitor.Wait(objectToWaitOn);
	}
	public static string GetHostName() {
		return Dns.GetHostName();
	}
	public static bool IsIPv6(IPAddress addr) {
		return addr.AddressFamily == AddressFamily.InterNetworkV6;
	}
	public static string PassThroughName(string host, bool includeIPv6Brackets) {
		return host;
	}
	public static string[] EmptyStringArray(string domain) {
		return new string[]{""};
	}
	public static string GetLocalHostName(bool suppressScopeId) {
		return PassThroughName(GetHostName(),suppressScopeId);
	}
	public static string GetLocalHost() {
		return GetLocalHostName(false);
	}
	public static Object GetDictionaryValue(IDictionary dict, Object key) {
		return dict[key];
	}
	public static void SetDictionaryValue(IDictionary dict, Object key, Object val) {
		dict[key] = val;
	}
	public static int IndexOfItem(ObjectList list, Object val) {
		return IndexOfItemFrom(list,val,0);
	}
	/// <summary>
	/// Matches null to null and otherwise uses the list item's Equals; returns -1 when nothing
	/// matches, including when startIndex is at or past the end.
	/// </summary>
	public static int IndexOfItemFrom(ObjectList list, Object val, int startIndex) {
		for(int x=startIndex; x<list.GetCount();x++) {
			Object val2 = list.GetItem(x);
			if((val2==null && val==null) || (val2!=null && val2.Equals(val)) ) { return x; }
		}
		return -1;
	}
	public static int LastIndexOfItem(ObjectList list, Object val) {
		for(int x=list.GetCount()-1;x>=0;x--) {
			Object val2 = list.GetItem(x);
			if((val2==null && val==null) || (val2!=null && val2.Equals(val)) ) { return x; }
		}
		return -1;
	}
	/// <summary>
	/// Dictionaries other than Hashtable are enumerated directly rather than copied.
	/// </summary>
	public static IEnumerator GetDictionaryKeyEnumerator(IDictionary dict) {
		//if this is a Hashtable duplicate it first so we are not modifying the Hashtable we are enumerating
		if(dict is Hashtable) dict = (IDictionary) ((Hashtable)dict).Clone();
		return EnumerateCollection(dict.Keys);
	}
	public static IEnumerator EnumerateCollection(ICollection col) {
		return col.GetEnumerator();
	}
	public static int GetDictionaryCount(IDictionary dict) {
		return dict.Count;
	}
	public static int GetLocalPort(Socket s) {
		if (s==null) return 0;
		if (s.LocalEndPoint==null) return 0;
		// The cast assumes an IP socket whose endpoint is an IPEndPoint.
		return ((IPEndPoint)s.LocalEndPoint).Port;
	}
	public static string GetLocalAddress(Socket s) {
		if (s==null) return "";
		if (s.LocalEndPoint==null) return "";
		return ((IPEndPoint)s.LocalEndPoint).Address.ToString();
	}
	public static bool IsSamePath(FilePath lf1, FilePath lf2) {
		return MoveFileOrFolder(lf1.GetPath(), lf2.GetPath());
	}
	/// <summary>
	/// A directory is moved inside dest under its own name, and the method then returns true
	/// because Directory.Move throws on failure. A file goes into dest when dest is a directory and
	/// is otherwise renamed to dest, returning RenameTo's result.
	/// </summary>
	public static bool MoveFileOrFolder(string path1, string dest) {
		FilePath destFile = new FilePath(dest);
		FilePath localFile = new FilePath(path1);
		if(localFile.IsDirectory()) {
			Directory.Move(path1, Path.Combine(dest, localFile.GetName()));
		}
		else {
			if(destFile.IsDirectory()) return localFile.RenameTo(new FilePath(Path.Combine(dest, localFile.GetName())));
			return localFile.RenameTo(destFile);
		}
		return true;
	}
	/// <summary>
	/// A name starting with a slash or backslash is returned as is, and only pairs of backslashes
	/// become '/' before joining. For example "logs" and "a.txt" join as "logs/a.txt", after which
	/// every '/' is replaced by FilePath.Separator.
	/// </summary>
	public static string CombinePath(string dir, string fileOrName) {
		string joinedPath;
		if(dir == null || dir.Length == 0) return fileOrName;
		if(fileOrName == null || fileOrName.Length == 0) return dir;
		if(fileOrName.StartsWith("\\",StringComparison.Ordinal) || fileOrName.StartsWith("/",StringComparison.Ordinal)) return fileOrName;
		dir = dir.Replace("\\\\", "/");
		fileOrName= fileOrName.Replace("\\\\", "/");
		joinedPath = dir;
		if(!joinedPath.EndsWith("/",StringComparison.Ordinal)) joinedPath += "/";
		joinedPath += fileOrName;
		joinedPath = joinedPath.Replace("/", FilePath.Separator.Replace("\\\\","\\\\\\\\"));
		return joinedPath;
    }
	public static string GetRemoteAddress(Socket s) {
		if (s==null) return "";
		if (s.RemoteEndPoint==null) return "";
		return ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
	}
	public static int GetRemotePort(Socket s) {
		if (s==null) return 0;
		if (s.RemoteEndPoint==null) return 0;
		return ((IPEndPoint)s.RemoteEndPoint).Port;
	}
	public static bool IsValidPath(string path1) {
		return new FilePath(path1).IsValid();
	}
	public static TextReader CreateTextReader(StreamAdapter stream) {
		return new StreamReader(StreamAdapter.ToStream(stream));
	}
	/// <summary>
	/// Any exception, such as an unknown encoding name, falls back to a reader with StreamReader's
	/// default encoding.
	/// </summary>
	public static TextReader CreateTextReaderWithEncoding(StreamAdapter stream, string encoding) {
		try {
			return new StreamReader(StreamAdapter.ToStream(stream), System.Text.Encoding.GetEncoding(encoding));
		} catch {
			return new StreamReader(StreamAdapter.ToStream(stream));
		}
	}
	public static TextWriter CreateTextWriter(StreamAdapter stream) {
		return new StreamWriter(StreamAdapter.ToStream(stream));
	}
	/// <summary>
	/// Same fallback as the reader: a failure yields a writer with StreamWriter's default encoding.
	/// </summary>
	public static TextWriter CreateTextWriterWithEncoding(StreamAdapter stream, string encoding) {
		try {
			return new StreamWriter(StreamAdapter.ToStream(stream), System.Text.Encoding.GetEncoding(encoding));
		} catch {
			return new StreamWriter(StreamAdapter.ToStream(stream));
		}
	}
	/// <summary>
	/// First tries length minus position on the base stream; an IOException or
	/// NotSupportedException, such as from a non-seekable stream, falls back to Available(), and a
	/// second IOException gives 0.
	/// </summary>
	public static long GetRemainingLength(StreamAdapter stream) {
		try {
			System.IO.Stream s = stream.BaseStream;
			return s.Length-s.Position;
		}
		catch(System.IO.IOException) {}
		catch(System.NotSupportedException) {}
		try {
			return stream.Available();
		}
		catch(System.IO.IOException) {}
		return 0;
	}
	public static object CreateInstance(Type type) {
		return Activator.CreateInstance(type);
	}
	public static bool IsValidFileName(string fileName) {
		if(fileName == null || fileName.Length == 0)
			return false;
		if(fileName.IndexOf((char) '\0') >= 0) // Avoid errors on platforms that fail when the filename contains a 0 in the middle.
			return false;
		return new FilePath(fileName).IsValid();
	}
}


/// <summary>
/// Forwards every conversion to the inner encoding, so only the preamble differs: GetPreamble
/// returns the inner byte-order mark only when emitPreamble is set, which decides whether writers
/// that emit the preamble start their output with a BOM.
/// </summary>
class EncodingWrapper : Encoding
{
	private Encoding innerEncoding;
	private bool emitPreamble;

	public EncodingWrapper(Encoding enc, bool bom)
	{
		innerEncoding = enc;
		emitPreamble = bom;
	}

	/// <summary>
	/// Defaults to no preamble.
	/// </summary>
	internal EncodingWrapper(Encoding enc) : this(enc, false)
	{
	}

	public override byte[] GetPreamble()
	{
		if(emitPreamble) return innerEncoding.GetPreamble();
		return PlatformInfo.EmptyBytes;
	}

	public override Int32 GetByteCount(char[] chars, int start, int len)
	{
		return innerEncoding.GetByteCount(chars, start, len);
	}

	public override Int32 GetBytes(char[] chars, int start, int n, byte[] buffer, int start1)
	{
		return innerEncoding.GetBytes(chars, start, n, buffer, start1);
	}

	public override Int32 GetCharCount(byte[] bytes, int start, int count)
	{
		return innerEncoding.GetCharCount(bytes, start, count);
	}

	public override Int32 GetChars(byte[] bytes, int start, int count, char[] chars, int start1)
	{
		return innerEncoding.GetChars(bytes, start, count, chars, start1);
	}

	public override Int32 GetMaxByteCount(Int32 charCount)
	{
		return innerEncoding.GetMaxByteCount(charCount);
	}

	public override Int32 GetMaxCharCount(Int32 byteCount)
	{
		return innerEncoding.GetMaxCharCount(byteCount);
	}
}
}
