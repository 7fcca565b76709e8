namespace Asn1Codec
{
	/// <summary>
	/// Names the curve of an Edwards key by its EcKeyData curve id (3 Ed25519, 4 Ed448).
	/// </summary>
	internal class EcCurveParameters
	{
		private readonly int curveId;

		public EcCurveParameters(int curveId)
		{
			this.curveId = curveId;
		}

		public int GetCurveId()
		{
			return curveId;
		}

		public string GetOid()
		{
			EcKeyData key = new EcKeyData();
			key.CurveId = curveId;
			return key.GetCurveOid();
		}
	}
}
