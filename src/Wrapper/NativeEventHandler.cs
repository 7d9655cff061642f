using System;

namespace EvneNor.Bridge.Wrapper
{
  /// <summary>
  /// Pairs a managed event handler with the native handle that native code passes back with each
  /// callback. Registered in NativeEventHandlerCache when made.
  /// </summary>
  internal class NativeEventHandler<T> where T : class
  {
    T m_Handler;
    IntPtr m_Native;

    NativeEventHandler(T handler)
    {
      m_Handler = handler;
      m_Native = Natives.CreateEventHandler();
      NativeEventHandlerCache.Add(this);
    }

    public T Handler
    {
      get { return m_Handler; }
    }

    public IntPtr Native
    {
      get { return m_Native; }
    }

    public static NativeEventHandler<T> FromNativeHandle(IntPtr nativeHandle)
    {
      return NativeEventHandlerCache.FromNativeHandle<T>(nativeHandle);
    }

    // The cached wrapper of this handler, else a new one
    public static NativeEventHandler<T> FromHandler(T handler)
    {
      return NativeEventHandlerCache.FromHandler(handler) ?? new NativeEventHandler<T>(handler);
    }
  }
}
