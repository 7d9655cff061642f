using System;
using System.Collections.Generic;

namespace EvneNor.Bridge.Wrapper
{
  internal class NativeEventHandlerCache
  {
    /// <summary>
    /// Dead weak references are pruned once every 10 calls that flush, not on each call.
    /// </summary>
    const int NativeHandlerCacheFlushInterval = 10;

    /// <summary>
    /// Finds the wrapper for a managed handler by reference identity. Returns null when none
    /// exists, and each miss counts toward the next flush.
    /// </summary>
    static public NativeEventHandler<T> FromHandler<T>(T eventHandler)
      where T : class
    {
      // Search for preexisting native event handler that corresponds to the event handler
      foreach (WeakReference cachedHandler in m_NativeHandlerCache)
      {
        NativeEventHandler<T> nativeHandler = cachedHandler.Target as NativeEventHandler<T>;
        // Reference equality on T, so two equal but distinct handler objects get separate
        // wrappers.
        if (nativeHandler != null && nativeHandler.Handler == eventHandler) // Reference comparison
          return nativeHandler;
      }

      // There isn't a native event handler for this yet.
      FlushCache(false);
      return null;
    }

    static public NativeEventHandler<T> FromNativeHandle<T>(IntPtr nativeHandle)
      where T : class
    {
      // Search for preexisting event handler that corresponds to the native event handler
      foreach (WeakReference cachedHandler in m_NativeHandlerCache)
      {
        NativeEventHandler<T> nativeHandler = cachedHandler.Target as NativeEventHandler<T>;
        // Matches on the native pointer. A collected wrapper has a null Target and is skipped.
        if (nativeHandler != null && nativeHandler.Native == nativeHandle) // The number of these will be small, so a linear search will suffice.
          return nativeHandler;
      }

      FlushCache(false);
      return null;
    }

    static public void Add<T>(NativeEventHandler<T> handler)
      where T : class
    {
      // Held weakly, so the cache never keeps a wrapper alive; the wrapper's owner must keep it
      // reachable for callbacks to find it.
      m_NativeHandlerCache.Add(new WeakReference(handler));
    }

    static public void Remove<T>(NativeEventHandler<T> handler)
      where T : class
    {
      // Only the first match is removed; duplicates added through Add stay until they die.
      for (int i = m_NativeHandlerCache.Count - 1; i >= 0; i--)
      {
        WeakReference item = m_NativeHandlerCache[i];
        if (item.Target as NativeEventHandler<T> == handler)
        {
          m_NativeHandlerCache.RemoveAt(i);
          break;
        }
      }

      FlushCache(false);
    }

    /// <summary>
    /// Nothing to release, because the entries are weak references.
    /// </summary>
    static public void Dispose()
    {
    }


    static List<WeakReference> m_NativeHandlerCache = new List<WeakReference>();
    static int m_NativeHandlerCacheFlushCountdown = NativeHandlerCacheFlushInterval;

    // Collect native event handlers that are no longer referenced.
    static void FlushCache(bool force)
    {
      // Flush the cache only after a set number of calls, or when forced
      if (!force && --m_NativeHandlerCacheFlushCountdown > 0)
        return;

      m_NativeHandlerCacheFlushCountdown = NativeHandlerCacheFlushInterval;
      for (int i = m_NativeHandlerCache.Count - 1; i >= 0; i--)
      {
        // Walking backwards keeps the remaining indices valid while entries are removed.
        if (!m_NativeHandlerCache[i].IsAlive)
          m_NativeHandlerCache.RemoveAt(i);
      }
    }
  }
}
