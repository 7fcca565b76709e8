/*
 * Sets the inherited provider handle to GCM chaining after the base constructor opens it, and
 * generates 12-byte random IVs.
 */
namespace Asn1Codec
{
	internal class CngAesGcm : NativeAesCipher
	{
		public CngAesGcm()
		{
			byte[] array = System.Text.Encoding.Unicode.GetBytes(BCryptNative.GcmModeName);
			BCryptNative.SetPropertyOrThrow(algorithmHandle, BCryptNative.ChainingModeProperty, array);
		}

		public override void GenerateIV()
		{
			SetIV(CryptoHelper.GenerateRandomBytes(12));
		}
	}
}
