/*
 * Creates a new, empty ClientCustomObjectSet for any requested type, bound to the SDK and data set
 * this builder was constructed with. Each call returns a separate set.
 */
namespace VALRAVIA.RIS.Sdk.Data
{
    internal class CustomObjectSetBuilder : ICustomObjectSetBuilder
    {
        readonly string _DataSetId;
        readonly IRisServerSdk _Sdk;

        public CustomObjectSetBuilder(IRisServerSdk sdk, string dataSetId)
        {
            _Sdk = sdk;
            _DataSetId = dataSetId;
        }

        public IClientCustomObjectSet<T> BuildCustomObjectSet<T>()
        {
            return new ClientCustomObjectSet<T>(_Sdk, _DataSetId);
        }
    }
}
