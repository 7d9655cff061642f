/*
 * Managed front end for the native client. The constructor registers the callback table,
 * Initialize hands the native side its directories and a renderer, Update, Pause and Resume
 * forward frame and lifecycle calls, and the feature properties wrap native objects when first
 * requested. The renderer also marks that native initialisation succeeded, and Dispose relies on
 * that.
 */
using EvneNor.Bridge.API;
using EvneNor.Bridge.API.Internal;
using System;

namespace EvneNor.Bridge.Wrapper
{
  internal class Client : IDisposable, IClient
  {
    Delegates m_Delegates;
    ISubscription m_Newsletter = null;
    ISubscription m_TellAFriend = null;
    IRating m_Rating;
    IReporting m_Reporting;
    IStore m_Store;
    IStoreInfo m_StoreInfo;

    public Client()
    {
      // Create and hook up the delegates
      m_Delegates = new Delegates();
      // The table is registered at construction, before Initialize, and stays in place until
      // Dispose swaps in an empty one.
      Natives.SetDelegates(m_Delegates.GetVTable());
    }

    public bool Initialize(IUnityRenderer renderer, string gameId, string dataDir, string cacheDir, string assetsDir)
    {
      return Initialize(renderer, gameId, string.Empty, dataDir, cacheDir, assetsDir);
    }

    public bool Initialize(IUnityRenderer renderer, string gameId, string langId, string dataDir, string cacheDir, string assetsDir)
    {
      // Start initialize
      m_Delegates.Renderer = renderer;
      // The renderer is set before the native call so the hooks can find it if they are invoked
      // during initialisation. If initialisation fails, it is cleared again.
      if (!Natives.InitializeClient(gameId, langId, dataDir, cacheDir, assetsDir))
      {
        m_Delegates.Renderer = null;
        return false;
      }

      return true;
    }

    public void Dispose()
    {
      // A renderer is only present after a successful Initialize, so FinalizeClient runs only for
      // a client that was initialised.
      if (m_Delegates != null && m_Delegates.Renderer != null)
      {
        Natives.FinalizeClient();
        m_Delegates.Renderer = null;
      }

      NativeEventHandlerCache.Dispose();
      // An all-zero table replaces the callbacks before m_Delegates is disposed, so the native
      // side holds no pointers to delegates whose handles are about to be freed.
      Natives.SetDelegates(new Delegates.VTable());

      if (m_Delegates != null)
      {
        m_Delegates.Dispose();
        m_Delegates = null;
      }
    }

    public void Update()
    {
      Natives.Update();
    }

    public void Pause()
    {
      Natives.Pause();
    }

    public void Resume()
    {
      Natives.Resume();
    }

    public void BeginScene()
    {
      // The scene calls reach the managed renderer through the hook without passing through native
      // code.
      m_Delegates.Display_BeginScene();
    }

    public void EndScene()
    {
      m_Delegates.Display_EndScene();
    }

    public IUI CreateDashboard()
    {
      IntPtr context = Natives.CreateDashboard();
      // Each call returns a new wrapper. A zero context gives null.
      return context != IntPtr.Zero ? new UI(context) : null;
    }

    public IUI CreateMoreGames()
    {
      IntPtr context = Natives.CreateMoreGames();
      return context != IntPtr.Zero ? new UI(context) : null;
    }

    public ISubscription Newsletter
    {
      get
      {
        // The wrapper is cached once it is created. While the native getter returns zero, the
        // property returns null and asks again on the next access. The other feature properties
        // follow the same pattern.
        if (m_Newsletter == null)
        {
          IntPtr nativeData = Natives.GetNewsletter();
          if (nativeData != IntPtr.Zero)
            m_Newsletter = new Subscription(nativeData);
        }

        return m_Newsletter;
      }
    }

    public ISubscription TellAFriend
    {
      get
      {
        if (m_TellAFriend == null)
        {
          IntPtr nativeData = Natives.GetTellAFriend();
          if (nativeData != IntPtr.Zero)
            m_TellAFriend = new Subscription(nativeData);
        }

        return m_TellAFriend;
      }
    }

    public IRating Rating
    {
      get
      {
        if (m_Rating == null)
        {
          IntPtr nativeData = Natives.GetRating();
          if (nativeData != IntPtr.Zero)
            m_Rating = new Rating(nativeData);
        }

        return m_Rating;
      }
    }

    public IReporting Reporting
    {
      get
      {
        if (m_Reporting == null)
        {
          IntPtr nativeData = Natives.GetReporting();
          if (nativeData != IntPtr.Zero)
            m_Reporting = new Reporting(nativeData);
        }

        return m_Reporting;
      }
    }

    public IStore Store
    {
      get
      {
        if (m_Store == null)
        {
          IntPtr nativeData = Natives.GetStore();
          if (nativeData != IntPtr.Zero)
            m_Store = new Store(nativeData);
        }

        return m_Store;
      }
    }

    public IStoreInfo StoreInfo
    {
      get
      {
        if (m_StoreInfo == null)
        {
          IntPtr nativeData = Natives.GetStoreInfo();
          if (nativeData != IntPtr.Zero)
            m_StoreInfo = new StoreInfo(nativeData);
        }

        return m_StoreInfo;
      }
    }
  }
}
