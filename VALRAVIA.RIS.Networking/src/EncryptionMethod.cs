/*
 * Lists the transport encryption choices: none, or SSL.
 */
namespace VALRAVIA.RIS.Networking
{
    public enum EncryptionMethod
    {
        None,
        Ssl
    }
}
