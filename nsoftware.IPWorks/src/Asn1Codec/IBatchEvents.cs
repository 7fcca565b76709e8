/*
 * Extends IMessageSink with one callback taking a return code and a file list.
 */
namespace Asn1Codec {
public interface IBatchEvents : IMessageSink {
void FireBatchResult(int returnCode, string[] fileList);
} // interface
} // namespace
