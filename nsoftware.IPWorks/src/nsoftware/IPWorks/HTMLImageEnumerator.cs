/*
 * Hands out each item of an untyped inner enumerator as an HTMLImage by passing it through the
 * supplied wrap delegate, and keeps a null item as null. Moving and resetting go straight to the
 * inner enumerator.
 */
using Asn1Codec;

namespace nsoftware.IPWorks {
public class HTMLImageEnumerator
  : System.Collections.Generic.IEnumerator<HTMLImage>
{
  private System.Collections.IEnumerator m_Enumerator;
  private ObjectTransform Wrap;

  internal HTMLImageEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    else return null;
  }

  public HTMLImage Current {
    // Each read calls the wrap delegate again, so it may return a new wrapper for the same raw
    // item.
    get { return (HTMLImage)WrapHelper(m_Enumerator.Current); }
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
    // Only drops the reference, and the inner enumerator is not told about it.
    m_Enumerator = null;
  }
}

}
