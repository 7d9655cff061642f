using EvneNor.Bridge.API;
using System;

namespace EvneNor.Bridge.Wrapper
{
  internal class StoreInfo : IStoreInfo
  {
    IntPtr m_Native;

    /// <summary>
    /// Stores the native store info handle from the client; it exposes no operations.
    /// </summary>
    public StoreInfo(IntPtr native)
    {
      m_Native = native;
    }
  }
}
