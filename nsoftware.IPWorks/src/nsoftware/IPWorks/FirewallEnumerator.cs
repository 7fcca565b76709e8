/*
 * Adapts a non-generic enumerator into a typed sequence of Firewall objects: MoveNext and Reset
 * pass straight through, and each read of Current runs the stored transform on the raw element,
 * turning null into null without calling the transform.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace nsoftware.IPWorks {
  public class FirewallEnumerator : System.Collections.Generic.IEnumerator<Firewall>, System.Collections.IEnumerator, System.IDisposable {
    private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal FirewallEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }
    protected object WrapHelper(object o) {
      if (o != null)
        return this.Wrap(o);
      return null;
    }
    public Firewall Current {
      get {
        return (Firewall)this.WrapHelper(this.m_Enumerator.Current);
      }
    }
    object IEnumerator.Current {
      get {
        return this.WrapHelper(this.m_Enumerator.Current);
      }
    }
    public bool MoveNext() {
      return this.m_Enumerator.MoveNext();
    }
    public void Reset() {
      this.m_Enumerator.Reset();
    }
    /// <summary>
    /// Only drops the inner reference without disposing it; any later MoveNext, Reset or Current
    /// then throws NullReferenceException.
    /// </summary>
    public void Dispose() {
      this.m_Enumerator = null;
    }
  }
}
