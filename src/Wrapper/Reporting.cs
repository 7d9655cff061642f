using EvneNor.Bridge.API;
using System;

namespace EvneNor.Bridge.Wrapper
{
  internal class Reporting : IReporting
  {
    IntPtr m_Native;

    /// <summary>
    /// Stores the native reporting handle from the client; it exposes no operations.
    /// </summary>
    public Reporting(IntPtr native)
    {
      m_Native = native;
    }
  }
}
