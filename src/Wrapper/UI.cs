using EvneNor.Bridge.API;
using System;

namespace EvneNor.Bridge.Wrapper
{
  internal class UI : IUI
  {
    IntPtr m_Native;
    // Held here because the cache holds it only weakly and native code only by its handle.
    NativeEventHandler<IUIEventHandler> m_EventHandler;

    public UI(IntPtr native)
    {
      m_Native = native;
    }

    public void Show(IUIEventHandler eventHandler)
    {
      m_EventHandler = NativeEventHandler<IUIEventHandler>.FromHandler(eventHandler);
      Natives.UI_Show(m_Native, m_EventHandler.Native);
    }
  }
}
