/*
 * Keeps a name for a disposable scope; Dispose does nothing.
 */
using System;
using Diagnostics = System.Diagnostics;

public class FScopedPerf : IDisposable {
  protected string mName;

  public FScopedPerf(string name) {
    mName = name;
  }

  public void Dispose() {
  }
}
