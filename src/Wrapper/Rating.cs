using EvneNor.Bridge.API;
using System;

namespace EvneNor.Bridge.Wrapper
{
  internal class Rating : IRating
  {
    IntPtr m_Native;

    /// <summary>
    /// Stores the native rating handle from the client; it exposes no operations.
    /// </summary>
    public Rating(IntPtr native)
    {
      m_Native = native;
    }
  }
}
