namespace Asn1Codec {
using System;
using Support;


	/// <summary>
	/// Holds a parameter's value as UTF-8 bytes, so the length is a byte count and may differ from
	/// the character count.
	/// </summary>
	internal class SoapParameter : CloneableBase {
		private ByteBuffer data = new ByteBuffer();
		private string name;
		private string parameterType;

		public SoapParameter() : this("", "", "") {
		}

		public SoapParameter(string name, string value) : this(name, value, "") {
		}

		public SoapParameter(String name, String value, String parameterType) {
			this.name = name;
			data._rGB("UTF-8");
			data._4oc(value);
			this.parameterType = parameterType;
		}

		/// <summary>
		/// The type is left unset by this constructor, so GetParameterType returns null;
		/// BuildEnvelope treats that as no attributes.
		/// </summary>
		public SoapParameter(String name, byte[] value, int length) {
			this.name = name;
			data._rGB("UTF-8");
			data._MH(value, length);
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return data._ycC();
		}

		/// <summary>
		/// The second argument of CopyRange is an end offset, so length is turned into offset + length.
		/// </summary>
		public byte[] GetBytesChunk(int offset, int length) {
			return data.CopyRange(offset, (offset + length));
		}

		public int GetLength() {
			return data.GetLength();
		}

		public string GetParameterType() {
			return parameterType;
		}

		public void SetName(String value) {
			name = value;
		}

		public void SetValue(String value) {
			data._4oc(value);
		}

		public void SetBytes(byte[] value) {
			data.Append(value);
		}

		public void SetParameterType(String value) {
			parameterType = value;
		}

		/// <summary>
		/// The clone gets its own data buffer holding a copy of the bytes, so writing a value
		/// through one does not change the other.
		/// </summary>
		public override object Clone() {
			SoapParameter copy = (SoapParameter)MemberwiseClone();
			int length = data.GetLength();
			copy.data = new ByteBuffer();
			copy.data._rGB("UTF-8");
			copy.data._MH(data.CopyRange(0, length), length);
			return copy;
		}
	}

}
