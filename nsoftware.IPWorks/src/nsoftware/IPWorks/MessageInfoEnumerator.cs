/*
 * Hands out each item of an untyped inner enumerator as a MessageInfo by applying the supplied
 * wrap delegate, and leaves null items null. MoveNext and Reset are delegated unchanged.
 */
using Asn1Codec;

namespace nsoftware.IPWorks {
public class MessageInfoEnumerator
  : System.Collections.Generic.IEnumerator<MessageInfo>
{
  private System.Collections.IEnumerator m_Enumerator;
  private ObjectTransform Wrap;

  internal MessageInfoEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    else return null;
  }

  public MessageInfo Current {
    // The wrap delegate runs on each read, so repeated reads may give separate wrapper objects.
    get { return (MessageInfo)WrapHelper(m_Enumerator.Current); }
  }

  object System.Collections.IEnumerator.Current {
    get { return WrapHelper(m_Enumerator.Current); }
  }

  public bool MoveNext() {
    return m_Enumerator.MoveNext();
  }

  public void Reset() {
    m_Enumerator.Reset();
  }

  public void Dispose() {
    // Only forgets the inner enumerator and does not call anything on it.
    m_Enumerator = null;
  }
}

}
