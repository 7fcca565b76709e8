using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires when a part in the RFC822/MIME message is returned.
  /// </summary>
  /// <remarks>
  ///   This event is fired during MIME message parsing when a part is encountered in the MIME-formatted message.
  /// 
  ///   Because MIME formatted messages (generally defined as messages that have the mime-version header) have a hierarchy,
  ///   like a directory tree on disk, to parse the message we often need to leave the top-level context and move into a
  ///   lower-level context for awhile. Consider the case where the top-level message has a content-type
  ///   of multipart/ mixed. When the MIME component sees this content-type it begins a new lower-level context to parse
  ///   the data contained within the multipart/ mixed part. Within this lower-level context there are multiple header
  ///   events and one or more data events. When the MIME component detects the end of the lower-level context (as specified
  ///   by a boundary line) it fires the PartHeader event again indicating that we have exited the lower-level context.
  ///
  ///   This creates an issue for a developer wanting to associate subsequent data with the right object (e.g., to store
  ///   it in the right database table). While in the lower-level context, we know what object we want to associate data with since
  ///   we have seen the part headers. However, when we exit this lower-level context there is no way to add data to the top-level
  ///   (object) context. For simplicity, data that is returned while in the top-level context can simply be discarded.
  /// </remarks>
  public class ImapMessagePartEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// A dotted path that counts from 1 at each level, so "1.1.2" means the second child of the
    /// first child of part 1. The PartMessage event fires again when a lower-level part ends.
    /// </summary>
    internal string _PartId;
    /// <summary>
    /// Size after decoding, not the encoded size; for example, a uuencoded part reports its decoded
    /// byte count.
    /// </summary>
    internal long _Size;
    /// <summary>
    /// When the part gives no type, this defaults to "text/plain".
    /// </summary>
    internal string _ContentType;
    internal string _Filename;
    internal string _ContentEncoding;
    /// <summary>
    /// Includes the name parameter when the part has one.
    /// </summary>
    internal string _Parameters;
    /// <summary>
    /// Indicates whether encoded parts such as Base64 or quoted-printable arrive already decoded or
    /// still in encoded form. Linked parts fire an event but deliver no data.
    /// </summary>
    internal string _MultipartMode;
    internal string _ContentId;
    /// <summary>
    /// Usually "inline" or "attachment"; other values such as form-data or file are also possible.
    /// </summary>
    internal string _ContentDisposition;

    /// <summary>
    /// ! <para> A numeric identifier that relates to all following headers and data.</para> 
    /// <para>If [new level] is true the PartId indicates how deep we are into the tree on this event in the form of 1.1.2 where the counting is separated by periods and
    /// represents the parent part index at each level of the tree.  The first part is always index 1, the second is 2, and so on.</para> 
    /// <para> The rest of the parameters are identical to that of the Header event.</para>
    /// 
    /// </summary>
    public string PartId {
        get {
        return _PartId; }
    }
    /// <summary>
    /// ! <para>The size of the MIME part that was not encoded (see MultipartMode).</para> 
    /// <para>For example, if the MIME part was encoded as uuencode, this will be the decoded uuencode size.</para>
    /// 
    /// </summary>
    public long Size {
        get {
        return _Size; }
    }
    /// <summary>
    /// ! <para>The content type of the current part.</para> 
    /// <para>The ContentType is a string representing the content type of the part.  The default ContentType is "text/plain".</para>
    /// 
    /// </summary>
    public string ContentType {
        get {
        return _ContentType; }
    }
    /// <summary>
    /// ! <para>This is the filename of the current part.</para>
    /// 
    /// </summary>
    public string Filename {
        get {
        return _Filename; }
    }
    /// <summary>
    /// ! <para>Lists the MIME encoding of the current part.</para>
    /// 
    /// </summary>
    public string ContentEncoding {
        get {
        return _ContentEncoding; }
    }
    /// <summary>
    /// ! <para>The MIME parameters of the current part.</para> 
    /// <para>The Parameters is a string describing the MIME part parameters. It includes the name parameter, if applicable.</para>
    /// 
    /// </summary>
    public string Parameters {
        get {
        return _Parameters; }
    }
    /// <summary>
    /// ! <para>Parameter indicates whether or not the MIME parts are separated from the original file or not.</para> 
    /// <para>It is possible in certain types of RFC822 messages that the MIME part arrives in an encoded form such as Quoted Printable or Base64.  In this case the  part has not been separated from the original file While each part is received in separate events, if you are saving the message to a file for example, each part will also be encoded.</para> 
    /// <para>If the  parts have been separated by the component each part will arrive as its decoded value instead of the encoded value.  For Quoted Printable or Base64 parts, the file will not be encoded. For parts that are encoded as UUencoded files, each individual part will be decoded separately.</para> 
    /// <para>Please note that this parameter applies only to files that are encoded and does not handle file linkage.  In the case that a file is linked to the primary document, an additional event is fired, however no data is received.  The component cannot enumerate linked parts for the user.</para>
    /// 
    /// </summary>
    public string MultipartMode {
        get {
        return _MultipartMode; }
    }
    /// <summary>
    /// ! <para>Contains a unique identifier that can be used to reference the part from other parts.</para>
    /// 
    /// </summary>
    public string ContentId {
        get {
        return _ContentId; }
    }
    /// <summary>
    /// ! <para>Contains information on how the content should be displayed.</para> 
    /// <para>The ContentDisposition header field provides information on how the content should be displayed.  Two common dispositions are inline and attachment.  An inline disposition should normally include its content in the message as opposed to an attachment that provides the data as a link or file that must be viewed separately.  Other possible dispositions include form-data and file.  Inline parts with a disposition of form-data generally allow a user to fill in a web form before returning data.  A file disposition is similar to an attachment but includes additional information regarding the file.</para>
    /// 
    /// </summary>

    public string ContentDisposition {
        get {
        return _ContentDisposition; }
    }

  }
}
