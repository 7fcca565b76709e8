using System;
using System.Runtime.InteropServices;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// The Windows SSPI calls of NtlmAuthenticator's system path (secur32.dll): a security token
	/// exchange for NTLM, Negotiate or Kerberos, the authenticated user name, and message wrap and
	/// unwrap. The credentials and context handles are kept by the caller as boxed SecHandle
	/// values. Used on Windows only.
	/// </summary>
	internal static class DomainLocator
	{
		private const int SecEOk = 0;
		private const int SecIContinueNeeded = 0x00090312;
		private const int SecICompleteNeeded = 0x00090313;
		private const int SecICompleteAndContinue = 0x00090314;
		private const int SecpkgCredInbound = 1;
		private const int SecpkgCredOutbound = 2;
		private const int SecurityNativeDrep = 0x10;
		private const int SecbufferData = 1;
		private const int SecbufferToken = 2;
		private const int SecbufferPadding = 9;
		private const int SecbufferStream = 10;
		private const int SecbufferChannelBindings = 14;
		private const int SecpkgAttrSizes = 0;
		private const int SecpkgAttrNames = 1;
		private const int SecWinntAuthIdentityUnicode = 2;
		private const uint SecqopWrapNoEncrypt = 0x80000001;
		private const int MaxTokenSize = 48 * 1024;

		[StructLayout(LayoutKind.Sequential)]
		private struct SecHandle
		{
			public IntPtr Lower;
			public IntPtr Upper;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SecBuffer
		{
			public int Size;
			public int Type;
			public IntPtr Buffer;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SecBufferDesc
		{
			public int Version;
			public int Count;
			public IntPtr Buffers;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct AuthIdentity
		{
			public string User;
			public int UserLength;
			public string Domain;
			public int DomainLength;
			public string Password;
			public int PasswordLength;
			public int Flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct ContextSizes
		{
			public int MaxToken;
			public int MaxSignature;
			public int BlockSize;
			public int SecurityTrailer;
		}

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		private static extern int AcquireCredentialsHandleW(string principal, string package, int credentialUse, IntPtr logonId, ref AuthIdentity authData, IntPtr getKeyFunction, IntPtr getKeyArgument, ref SecHandle credential, out long expiry);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode, EntryPoint = "AcquireCredentialsHandleW")]
		private static extern int AcquireDefaultCredentialsHandleW(string principal, string package, int credentialUse, IntPtr logonId, IntPtr authData, IntPtr getKeyFunction, IntPtr getKeyArgument, ref SecHandle credential, out long expiry);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		private static extern int InitializeSecurityContextW(ref SecHandle credential, IntPtr context, string targetName, int contextRequest, int reserved1, int targetDataRep, IntPtr input, int reserved2, ref SecHandle newContext, ref SecBufferDesc output, out int contextAttributes, out long expiry);

		[DllImport("secur32.dll")]
		private static extern int AcceptSecurityContext(ref SecHandle credential, IntPtr context, IntPtr input, int contextRequest, int targetDataRep, ref SecHandle newContext, ref SecBufferDesc output, out int contextAttributes, out long expiry);

		[DllImport("secur32.dll")]
		private static extern int CompleteAuthToken(ref SecHandle context, ref SecBufferDesc token);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		private static extern int QueryContextAttributesW(ref SecHandle context, int attribute, IntPtr buffer);

		[DllImport("secur32.dll")]
		private static extern int EncryptMessage(ref SecHandle context, uint qop, ref SecBufferDesc message, int sequence);

		[DllImport("secur32.dll")]
		private static extern int DecryptMessage(ref SecHandle context, ref SecBufferDesc message, int sequence, out uint qop);

		[DllImport("secur32.dll")]
		private static extern int FreeCredentialsHandle(ref SecHandle credential);

		[DllImport("secur32.dll")]
		private static extern int DeleteSecurityContext(ref SecHandle context);

		[DllImport("secur32.dll")]
		private static extern int FreeContextBuffer(IntPtr buffer);

		internal static void FreeSspiHandles(ref object credentials, ref object context)
		{
			if (context is SecHandle)
			{
				SecHandle handle = (SecHandle)context;
				DeleteSecurityContext(ref handle);
			}
			if (credentials is SecHandle)
			{
				SecHandle handle = (SecHandle)credentials;
				FreeCredentialsHandle(ref handle);
			}
			context = null;
			credentials = null;
		}

		/// <summary>
		/// One step of the token exchange: the output token for the input token (empty to start).
		/// Without a user the logged-on user's credentials are used. A byte[] channel binding
		/// (schannelContext) is passed when extended protection is on.
		/// </summary>
		internal static byte[] GetSspiToken(string protocol, string remoteHost, string user, string domain, string password, byte[] inputToken, bool isServer, ref object credentials, ref object context, object schannelContext, bool extendedProtection, int requestFlags, TextBuilder trace)
		{
			string package = CodecUtilities.IsNullOrEmpty(protocol) ? "Negotiate" : protocol;
			int status;
			if (!(credentials is SecHandle))
			{
				SecHandle credential = new SecHandle();
				long expiry;
				int use = isServer ? SecpkgCredInbound : SecpkgCredOutbound;
				if (CodecUtilities.IsNullOrEmpty(user))
				{
					status = AcquireDefaultCredentialsHandleW(null, package, use, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref credential, out expiry);
				}
				else
				{
					AuthIdentity identity = new AuthIdentity
					{
						User = user,
						UserLength = user.Length,
						Domain = domain ?? "",
						DomainLength = (domain ?? "").Length,
						Password = password ?? "",
						PasswordLength = (password ?? "").Length,
						Flags = SecWinntAuthIdentityUnicode
					};
					status = AcquireCredentialsHandleW(null, package, use, IntPtr.Zero, ref identity, IntPtr.Zero, IntPtr.Zero, ref credential, out expiry);
				}
				Check(status, "AcquireCredentialsHandle", trace);
				credentials = credential;
			}

			SecHandle credentialHandle = (SecHandle)credentials;
			SecHandle newContext = context is SecHandle ? (SecHandle)context : new SecHandle();
			IntPtr outputMemory = Marshal.AllocHGlobal(MaxTokenSize);
			IntPtr outputBuffers = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SecBuffer)));
			IntPtr inputDesc = IntPtr.Zero;
			IntPtr inputBuffers = IntPtr.Zero;
			IntPtr inputMemory = IntPtr.Zero;
			IntPtr bindingMemory = IntPtr.Zero;
			IntPtr contextMemory = IntPtr.Zero;
			try
			{
				Marshal.StructureToPtr(new SecBuffer { Size = MaxTokenSize, Type = SecbufferToken, Buffer = outputMemory }, outputBuffers, false);
				SecBufferDesc output = new SecBufferDesc { Version = 0, Count = 1, Buffers = outputBuffers };

				byte[] binding = extendedProtection ? schannelContext as byte[] : null;
				bool hasInput = inputToken != null && inputToken.Length > 0;
				if (hasInput || binding != null)
				{
					int count = (hasInput ? 1 : 0) + (binding != null ? 1 : 0);
					int size = Marshal.SizeOf(typeof(SecBuffer));
					inputBuffers = Marshal.AllocHGlobal(size * count);
					int index = 0;
					if (hasInput)
					{
						inputMemory = Marshal.AllocHGlobal(inputToken.Length);
						Marshal.Copy(inputToken, 0, inputMemory, inputToken.Length);
						Marshal.StructureToPtr(new SecBuffer { Size = inputToken.Length, Type = SecbufferToken, Buffer = inputMemory }, inputBuffers, false);
						index++;
					}
					if (binding != null)
					{
						bindingMemory = Marshal.AllocHGlobal(binding.Length);
						Marshal.Copy(binding, 0, bindingMemory, binding.Length);
						Marshal.StructureToPtr(new SecBuffer { Size = binding.Length, Type = SecbufferChannelBindings, Buffer = bindingMemory }, new IntPtr(inputBuffers.ToInt64() + size * index), false);
					}
					inputDesc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SecBufferDesc)));
					Marshal.StructureToPtr(new SecBufferDesc { Version = 0, Count = count, Buffers = inputBuffers }, inputDesc, false);
				}
				if (context is SecHandle)
				{
					contextMemory = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SecHandle)));
					Marshal.StructureToPtr((SecHandle)context, contextMemory, false);
				}

				int attributes;
				long expiry;
				if (isServer)
				{
					status = AcceptSecurityContext(ref credentialHandle, contextMemory, inputDesc, requestFlags, SecurityNativeDrep, ref newContext, ref output, out attributes, out expiry);
				}
				else
				{
					string target = CodecUtilities.IsNullOrEmpty(remoteHost) ? null : (package.Equals("NTLM", StringComparison.OrdinalIgnoreCase) ? remoteHost : "HTTP/" + remoteHost);
					status = InitializeSecurityContextW(ref credentialHandle, contextMemory, target, requestFlags, 0, SecurityNativeDrep, inputDesc, 0, ref newContext, ref output, out attributes, out expiry);
				}
				if (status == SecICompleteNeeded || status == SecICompleteAndContinue)
				{
					Check(CompleteAuthToken(ref newContext, ref output), "CompleteAuthToken", trace);
				}
				else if (status != SecEOk && status != SecIContinueNeeded)
				{
					Check(status, isServer ? "AcceptSecurityContext" : "InitializeSecurityContext", trace);
				}
				context = newContext;

				SecBuffer result = (SecBuffer)Marshal.PtrToStructure(outputBuffers, typeof(SecBuffer));
				byte[] token = new byte[result.Size];
				if (result.Size > 0)
				{
					Marshal.Copy(result.Buffer, token, 0, result.Size);
				}
				return token;
			}
			finally
			{
				Free(outputMemory);
				Free(outputBuffers);
				Free(inputDesc);
				Free(inputBuffers);
				Free(inputMemory);
				Free(bindingMemory);
				Free(contextMemory);
			}
		}

		/// <summary>The name of the authenticated user of the context, or "" when there is none.</summary>
		internal static string GetSspiUserName(object context, object credentials)
		{
			if (!(context is SecHandle))
			{
				return "";
			}
			SecHandle handle = (SecHandle)context;
			IntPtr names = Marshal.AllocHGlobal(IntPtr.Size);
			try
			{
				if (QueryContextAttributesW(ref handle, SecpkgAttrNames, names) != SecEOk)
				{
					return "";
				}
				IntPtr name = Marshal.ReadIntPtr(names);
				string user = Marshal.PtrToStringUni(name);
				FreeContextBuffer(name);
				return user ?? "";
			}
			finally
			{
				Marshal.FreeHGlobal(names);
			}
		}

		/// <summary>Wraps a message: token, data and padding, encrypted when confidential.</summary>
		internal static byte[] SspiWrap(object context, bool confidential, byte[] data, int offset)
		{
			SecHandle handle = (SecHandle)context;
			ContextSizes sizes = QuerySizes(ref handle);
			int length = data.Length - offset;
			int size = Marshal.SizeOf(typeof(SecBuffer));
			IntPtr token = Marshal.AllocHGlobal(Math.Max(1, sizes.SecurityTrailer));
			IntPtr message = Marshal.AllocHGlobal(Math.Max(1, length));
			IntPtr padding = Marshal.AllocHGlobal(Math.Max(1, sizes.BlockSize));
			IntPtr buffers = Marshal.AllocHGlobal(size * 3);
			try
			{
				Marshal.Copy(data, offset, message, length);
				Marshal.StructureToPtr(new SecBuffer { Size = sizes.SecurityTrailer, Type = SecbufferToken, Buffer = token }, buffers, false);
				Marshal.StructureToPtr(new SecBuffer { Size = length, Type = SecbufferData, Buffer = message }, new IntPtr(buffers.ToInt64() + size), false);
				Marshal.StructureToPtr(new SecBuffer { Size = sizes.BlockSize, Type = SecbufferPadding, Buffer = padding }, new IntPtr(buffers.ToInt64() + 2 * size), false);
				SecBufferDesc description = new SecBufferDesc { Version = 0, Count = 3, Buffers = buffers };
				Check(EncryptMessage(ref handle, confidential ? 0 : SecqopWrapNoEncrypt, ref description, 0), "EncryptMessage", null);
				byte[] result = new byte[0];
				for (int i = 0; i < 3; i++)
				{
					SecBuffer part = (SecBuffer)Marshal.PtrToStructure(new IntPtr(buffers.ToInt64() + i * size), typeof(SecBuffer));
					byte[] bytes = new byte[part.Size];
					if (part.Size > 0)
					{
						Marshal.Copy(part.Buffer, bytes, 0, part.Size);
					}
					result = CodecUtilities.ConcatBytes(result, bytes);
				}
				return result;
			}
			finally
			{
				Free(token);
				Free(message);
				Free(padding);
				Free(buffers);
			}
		}

		/// <summary>Unwraps a message; wasEncrypted tells whether it was encrypted or only signed.</summary>
		internal static byte[] SspiUnwrap(object context, byte[] data, int offset, ref bool wasEncrypted)
		{
			SecHandle handle = (SecHandle)context;
			int length = data.Length - offset;
			int size = Marshal.SizeOf(typeof(SecBuffer));
			IntPtr stream = Marshal.AllocHGlobal(Math.Max(1, length));
			IntPtr buffers = Marshal.AllocHGlobal(size * 2);
			try
			{
				Marshal.Copy(data, offset, stream, length);
				Marshal.StructureToPtr(new SecBuffer { Size = length, Type = SecbufferStream, Buffer = stream }, buffers, false);
				Marshal.StructureToPtr(new SecBuffer { Size = 0, Type = SecbufferData, Buffer = IntPtr.Zero }, new IntPtr(buffers.ToInt64() + size), false);
				SecBufferDesc description = new SecBufferDesc { Version = 0, Count = 2, Buffers = buffers };
				uint qop;
				Check(DecryptMessage(ref handle, ref description, 0, out qop), "DecryptMessage", null);
				wasEncrypted = qop != SecqopWrapNoEncrypt;
				SecBuffer part = (SecBuffer)Marshal.PtrToStructure(new IntPtr(buffers.ToInt64() + size), typeof(SecBuffer));
				byte[] result = new byte[part.Size];
				if (part.Size > 0)
				{
					Marshal.Copy(part.Buffer, result, 0, part.Size);
				}
				return result;
			}
			finally
			{
				Free(stream);
				Free(buffers);
			}
		}

		private static ContextSizes QuerySizes(ref SecHandle handle)
		{
			IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ContextSizes)));
			try
			{
				Check(QueryContextAttributesW(ref handle, SecpkgAttrSizes, memory), "QueryContextAttributes", null);
				return (ContextSizes)Marshal.PtrToStructure(memory, typeof(ContextSizes));
			}
			finally
			{
				Marshal.FreeHGlobal(memory);
			}
		}

		private static void Check(int status, string call, TextBuilder trace)
		{
			if (status != SecEOk)
			{
				string message = call + " failed: 0x" + status.ToString("X8");
				if (trace != null)
				{
					trace.Append(message).Append("\r\n");
				}
				throw new MailException(status, message);
			}
		}

		private static void Free(IntPtr memory)
		{
			if (memory != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(memory);
			}
		}
	}
}
