using System;

namespace Asn1Codec
{
	/// <summary>
	/// The licence check of the components. It holds no keys and accepts none: every call refuses
	/// by throwing LicenseException, and each component then goes its own trial way.
	/// </summary>
	internal static class LicenseManager
	{
		public static void CheckLicense(int product, Type component, string runtimeKey)
		{
			throw new LicenseException();
		}

		public static void Check(int product, Type component, string runtimeKey)
		{
			throw new LicenseException();
		}

		public static void Validate(int product, Type component, string runtimeKey)
		{
			throw new LicenseException();
		}

		public static void _zDb(int product, Type component, string runtimeKey)
		{
			throw new LicenseException();
		}

		public static string GetRuntimeLicense(int product, Type component, ref int status)
		{
			throw new LicenseException();
		}

		public static string GetRuntimeKey(int product, Type component, ref int status)
		{
			throw new LicenseException();
		}

		public static string GetLicenseKey(int product, Type component, ref int status)
		{
			throw new LicenseException();
		}

		public static string GetRegisteredKey(int product, Type component, ref int status)
		{
			throw new LicenseException();
		}

		public static string GetLicense(int product, Type component, ref int status)
		{
			throw new LicenseException();
		}

		public static string _10c(int product, Type component, ref int status)
		{
			throw new LicenseException();
		}

		public static string GetLicenseInfo(int product, Type component, string runtimeKey, string options)
		{
			throw new LicenseException();
		}

		public static string _98b(int product, Type component, string runtimeKey, string options)
		{
			throw new LicenseException();
		}
	}
}
