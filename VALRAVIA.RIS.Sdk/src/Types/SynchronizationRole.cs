/*
 * Three synchronization roles; StandAlone, the first member, is the default value 0.
 */
namespace VALRAVIA.RIS.Sdk.Types
{
    public enum SynchronizationRole
    {
        StandAlone,
        Master,
        Slave
    }
}
