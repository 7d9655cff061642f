/*
 * Forwards purchases, restores and detail requests to the native store. Each product id is copied
 * into a native UTF-8 buffer that lives only for the native call. Keep wraps and retains the
 * handler, and the native request handle that comes back is reinterpreted as the RequestId the
 * replies carry.
 */
using EvneNor.Bridge.API;
using System;
using System.Collections.Generic;

namespace EvneNor.Bridge.Wrapper
{
  internal class Store : IStore
  {
    IntPtr m_Native;
    // Every handler handed to native code stays reachable, as replies come on a later Update.
    HashSet<NativeEventHandler<IStoreEventHandler>> m_EventHandlers = new HashSet<NativeEventHandler<IStoreEventHandler>>();

    public Store(IntPtr native)
    {
      m_Native = native;
    }

    public RequestId Purchase(string productId, IStoreEventHandler eventHandler)
    {
      // Freed right after the call, so the buffer is valid only while Store_Purchase runs.
      IntPtr nativeProductId = Utilities.NativeUtf8FromString(productId);
      IntPtr requestId = Natives.Store_Purchase(m_Native, nativeProductId, Keep(eventHandler));
      Utilities.FreeNativeUtf8(nativeProductId);
      // ConvertValue reuses the handle's bytes; a zero handle compares equal to RequestId.Empty.
      return Utilities.ConvertValue<RequestId, IntPtr>(requestId);
    }

    public RequestId RestoreProducts(IStoreEventHandler eventHandler)
    {
      return Utilities.ConvertValue<RequestId, IntPtr>(Natives.Store_RestoreProducts(m_Native, Keep(eventHandler)));
    }

    public RequestId RequestProductDetails(string productId, IStoreEventHandler eventHandler)
    {
      IntPtr nativeProductId = Utilities.NativeUtf8FromString(productId);
      IntPtr requestId = Natives.Store_RequestProductDetails(m_Native, nativeProductId, Keep(eventHandler));
      Utilities.FreeNativeUtf8(nativeProductId);
      return Utilities.ConvertValue<RequestId, IntPtr>(requestId);
    }

    /// <summary>
    /// FromHandler returns the cached wrapper for a handler when the cache still has one, so
    /// repeated requests with the same handler add no new set entry; entries are never removed.
    /// </summary>
    IntPtr Keep(IStoreEventHandler eventHandler)
    {
      NativeEventHandler<IStoreEventHandler> nativeHandler = NativeEventHandler<IStoreEventHandler>.FromHandler(eventHandler);
      m_EventHandlers.Add(nativeHandler);
      return nativeHandler.Native;
    }
  }
}
