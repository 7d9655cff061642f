/*
 * Sends or resets a subscription through its native object. Like Store, it passes the address as a
 * UTF-8 buffer that lives only for the call, and it keeps each handler wrapper in a set so the
 * wrapper outlives the call.
 */
using EvneNor.Bridge.API;
using System;
using System.Collections.Generic;

namespace EvneNor.Bridge.Wrapper
{
  internal class Subscription : ISubscription
  {
    IntPtr m_Native;
    // Every handler handed to native code stays reachable, as replies come on a later Update.
    HashSet<NativeEventHandler<ISubscriptionEventHandler>> m_EventHandlers = new HashSet<NativeEventHandler<ISubscriptionEventHandler>>();

    public Subscription(IntPtr native)
    {
      m_Native = native;
    }

    public void Send(string address, ISubscriptionEventHandler eventHandler)
    {
      // The buffer is freed once Subscription_Send returns; an empty address is converted and sent
      // like any other.
      IntPtr nativeAddress = Utilities.NativeUtf8FromString(address);
      Natives.Subscription_Send(m_Native, nativeAddress, Keep(eventHandler));
      Utilities.FreeNativeUtf8(nativeAddress);
    }

    public void Reset(ISubscriptionEventHandler eventHandler)
    {
      Natives.Subscription_Reset(m_Native, Keep(eventHandler));
    }

    /// <summary>
    /// Reuses cached wrappers the same way Store.Keep does, and the set only grows.
    /// </summary>
    IntPtr Keep(ISubscriptionEventHandler eventHandler)
    {
      NativeEventHandler<ISubscriptionEventHandler> nativeHandler = NativeEventHandler<ISubscriptionEventHandler>.FromHandler(eventHandler);
      m_EventHandlers.Add(nativeHandler);
      return nativeHandler.Native;
    }
  }
}
