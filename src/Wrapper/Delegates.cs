/*
 * Builds the table of function pointers that native code uses to call back into managed code. Each
 * slot points to a static hook. The rendering hooks forward to one renderer shared by all
 * instances. The UI, subscription and store hooks look up the registered event handler for the
 * native handle and call it. GetVTable creates the delegates and keeps them alive through GC
 * handles, and Dispose releases those handles, so the table must be replaced on the native side
 * before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using EvneNor.Bridge.API;
using EvneNor.Bridge.API.Internal;

namespace EvneNor.Bridge.Wrapper
{
  /// <summary>
  /// Holds the GC handles for the callback delegates it hands out. Client creates one in its
  /// constructor.
  /// </summary>
  internal class Delegates : IDisposable
  {
    /// <summary>
    /// This is static so that the static hooks, which have no instance, can reach it. Setting
    /// Renderer on any instance changes it for every hook. The hooks use it without a null check,
    /// so it must be set whenever native code may call them.
    /// </summary>
    static IUnityRenderer m_Renderer;
    /// <summary>
    /// Handles added by Pin. They keep each delegate reachable while native code holds its function
    /// pointer.
    /// </summary>
    List<GCHandle> m_PinnedFunctions = new List<GCHandle>();

    /// <summary>
    /// Field order is the slot order the native side reads: slot n holds the hook assigned to Ptr n
    /// in GetVTable. A default VTable has every slot zero, and Client.Dispose uses that to clear
    /// the callbacks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 84)]
    public struct VTable
    {
      // C# delegate implementation
      public IntPtr Ptr00;
      public IntPtr Ptr01;
      public IntPtr Ptr02;
      public IntPtr Ptr03;
      public IntPtr Ptr04;
      public IntPtr Ptr05;
      public IntPtr Ptr06;
      public IntPtr Ptr07;
      public IntPtr Ptr08;
      public IntPtr Ptr09;
      public IntPtr Ptr10;
      public IntPtr Ptr11;
      public IntPtr Ptr12;
      public IntPtr Ptr13;
      public IntPtr Ptr14;
      public IntPtr Ptr15;
      public IntPtr Ptr16;
      public IntPtr Ptr17;
      public IntPtr Ptr18;
      public IntPtr Ptr19;
      public IntPtr Ptr20;
    }


    public Delegates()
    {
    }

    /// <summary>
    /// After Unpin the delegates may be collected, so their function pointers must already be gone
    /// from the native side.
    /// </summary>
    public void Dispose()
    {
      // Let GC clean these up
      Unpin();
    }


    // Bridge calls back to C, an extra level of indirection to C# delegates
    public int Host_GetWidth()
    {
        // Each instance method here calls the matching static hook directly in managed code,
        // without going through native code.
        return Host_GetWidth_Hook();
    }

    public int Host_GetHeight()
    {
        return Host_GetHeight_Hook();
    }

    public void Display_BeginScene()
    {
        // Client.BeginScene and Client.EndScene reach the renderer through this pair.
        Display_BeginScene_Hook();
    }

    public void Display_EndScene()
    {
        Display_EndScene_Hook();
    }

    public void Display_SetBlendMode(int mode)
    {
        Display_SetBlendMode_Hook(mode);
    }

    public IntPtr Display_CreateImage(int width, int height, int format, IntPtr data, int size)
    {
        return Display_CreateImage_Hook(width, height, format, data, size);
    }

    public bool Display_UpdateImage(IntPtr image, Rect rect, IntPtr data, int size)
    {
        return Display_UpdateImage_Hook(image, rect, data, size);
    }

    public void Display_DestroyImage(IntPtr image)
    {
        Display_DestroyImage_Hook(image);
    }

    public void Display_DrawImage(IntPtr image, Matrix4 matrix, Rect rect, Color color)
    {
        Display_DrawImage_Hook(image, matrix, rect, color);
    }

    public void Display_DrawPrimitive(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount)
    {
        Display_DrawPrimitive_Hook(image, matrix, vertices, texCoords, colors, vertexCount);
    }

    public void Display_DrawPrimitiveIndexed(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount, IntPtr indices, int indexCount)
    {
        Display_DrawPrimitiveIndexed_Hook(image, matrix, vertices, texCoords, colors, vertexCount, indices, indexCount);
    }

    public void UI_OnDismiss(IntPtr handler)
    {
        UI_OnDismiss_Hook(handler);
    }

    public void UI_OnButtonPress(IntPtr handler, string id)
    {
        UI_OnButtonPress_Hook(handler, id);
    }

    public void Subscription_OnWillSend(IntPtr handler)
    {
        Subscription_OnWillSend_Hook(handler);
    }

    public void Subscription_OnWasSent(IntPtr handler)
    {
        Subscription_OnWasSent_Hook(handler);
    }

    public void Subscription_OnSendFailed(IntPtr handler, string error)
    {
        Subscription_OnSendFailed_Hook(handler, error);
    }

    public void Subscription_OnSendCancelled(IntPtr handler)
    {
        Subscription_OnSendCancelled_Hook(handler);
    }

    public void Subscription_OnWasReset(IntPtr handler)
    {
        Subscription_OnWasReset_Hook(handler);
    }

    public void Store_OnPurchaseFinished(IntPtr handler, IntPtr requestId, string productId, int type, string extraMessage)
    {
        // The store forwarders pass requestId on as the raw pointer. It is converted to RequestId
        // only in the static hooks.
        Store_OnPurchaseFinished_Hook(handler, requestId, productId, type, extraMessage);
    }

    public bool Store_OnRestoreProduct(IntPtr handler, IntPtr requestId, string productId, int hasNext, string extraMessage)
    {
        return Store_OnRestoreProduct_Hook(handler, requestId, productId, hasNext, extraMessage);
    }

    public bool Store_OnProductDetails(IntPtr handler, IntPtr requestId, string productId, IntPtr details, int hasNext, string extraMessage)
    {
        return Store_OnProductDetails_Hook(handler, requestId, productId, details, hasNext, extraMessage);
    }


    // Actual hook functions
    public static int Host_GetWidth_Hook()
    {
      // Rendering hooks pass their arguments to the shared renderer unchanged, including raw
      // pointers into native memory. The width and height reported to native code are whatever the
      // renderer reports at the moment of the call.
      return m_Renderer.Width;
    }

    public static int Host_GetHeight_Hook()
    {
      return m_Renderer.Height;
    }

    public static void Display_BeginScene_Hook()
    {
      m_Renderer.BeginScene();
    }

    public static void Display_EndScene_Hook()
    {
      m_Renderer.EndScene();
    }

    public static void Display_SetBlendMode_Hook(int mode)
    {
      m_Renderer.SetBlendMode(mode);
    }

    public static IntPtr Display_CreateImage_Hook(int width, int height, int format, IntPtr data, int size)
    {
        return m_Renderer.CreateImage(width, height, format, data, size);
    }

    public static bool Display_UpdateImage_Hook(IntPtr image, Rect rect, IntPtr data, int size)
    {
        return m_Renderer.UpdateImage(image, rect, data, size);
    }

    public static void Display_DestroyImage_Hook(IntPtr image)
    {
        m_Renderer.DestroyImage(image);
    }

    public static void Display_DrawImage_Hook(IntPtr image, Matrix4 matrix, Rect rect, Color color)
    {
        m_Renderer.DrawImage(image, matrix, rect, color);
    }

    public static void Display_DrawPrimitive_Hook(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount)
    {
        m_Renderer.DrawPrimitive(image, matrix, vertices, texCoords, colors, vertexCount);
    }

    public static void Display_DrawPrimitiveIndexed_Hook(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount, IntPtr indices, int indexCount)
    {
        m_Renderer.DrawPrimitiveIndexed(image, matrix, vertices, texCoords, colors, vertexCount, indices, indexCount);
    }

    public static void UI_OnDismiss_Hook(IntPtr handler)
    {
        // The native handle is mapped back to its NativeEventHandler through
        // NativeEventHandlerCache, which returns null when no live entry matches. The handler must
        // therefore stay registered and referenced while native code may raise events for it.
        NativeEventHandler<IUIEventHandler> nativeHandler = NativeEventHandler<IUIEventHandler>.FromNativeHandle(handler);
        // OnDismiss takes no arguments. The handle only selects which handler receives the call.
        nativeHandler.Handler.OnDismiss();
    }

    public static void UI_OnButtonPress_Hook(IntPtr handler, string id)
    {
        NativeEventHandler<IUIEventHandler> nativeHandler = NativeEventHandler<IUIEventHandler>.FromNativeHandle(handler);
        nativeHandler.Handler.OnButtonPressed(id);
    }

    public static void Subscription_OnWillSend_Hook(IntPtr handler)
    {
      // Subscription hooks use the same lookup and call the matching method on the subscription
      // handler.
      NativeEventHandler<ISubscriptionEventHandler> nativeHandler = NativeEventHandler<ISubscriptionEventHandler>.FromNativeHandle(handler);
      nativeHandler.Handler.OnWillSend();
    }

    public static void Subscription_OnWasSent_Hook(IntPtr handler)
    {
      NativeEventHandler<ISubscriptionEventHandler> nativeHandler = NativeEventHandler<ISubscriptionEventHandler>.FromNativeHandle(handler);
      nativeHandler.Handler.OnWasSent();
    }

    public static void Subscription_OnSendFailed_Hook(IntPtr handler, string error)
    {
      NativeEventHandler<ISubscriptionEventHandler> nativeHandler = NativeEventHandler<ISubscriptionEventHandler>.FromNativeHandle(handler);
      // The error text arrives already marshalled to a managed string.
      nativeHandler.Handler.OnSendFailed(error);
    }

    public static void Subscription_OnSendCancelled_Hook(IntPtr handler)
    {
      NativeEventHandler<ISubscriptionEventHandler> nativeHandler = NativeEventHandler<ISubscriptionEventHandler>.FromNativeHandle(handler);
      nativeHandler.Handler.OnSendCancelled();
    }

    public static void Subscription_OnWasReset_Hook(IntPtr handler)
    {
      NativeEventHandler<ISubscriptionEventHandler> nativeHandler = NativeEventHandler<ISubscriptionEventHandler>.FromNativeHandle(handler);
      nativeHandler.Handler.OnWasReset();
    }

    public static void Store_OnPurchaseFinished_Hook(IntPtr handler, IntPtr requestId, string productId, int type, string extraMessage)
    {
      NativeEventHandler<IStoreEventHandler> nativeHandler = NativeEventHandler<IStoreEventHandler>.FromNativeHandle(handler);
      // The raw request pointer is reinterpreted as a RequestId so callers can compare it with ids
      // they hold. The int type is cast straight to PurchaseRequestState, so native values must
      // match that enum.
      nativeHandler.Handler.OnPurchaseFinished(Utilities.ConvertValue<RequestId, IntPtr>(requestId), productId, (PurchaseRequestState)type, extraMessage);
    }

    public static bool Store_OnRestoreProduct_Hook(IntPtr handler, IntPtr requestId, string productId, int hasNext, string extraMessage)
    {
      NativeEventHandler<IStoreEventHandler> nativeHandler = NativeEventHandler<IStoreEventHandler>.FromNativeHandle(handler);
      // hasNext arrives as a C int, and any nonzero value becomes true. The handler's bool result
      // is returned to the native caller.
      return nativeHandler.Handler.OnRestoreProduct(Utilities.ConvertValue<RequestId, IntPtr>(requestId), productId, hasNext != 0, extraMessage);
    }

    public static bool Store_OnProductDetails_Hook(IntPtr handler, IntPtr requestId, string productId, IntPtr details, int hasNext, string extraMessage)
    {
      IProductDetails productDetails = null;
      // A zero details pointer reaches the handler as null rather than as an empty ProductDetails.
      if (!IsNull(details))
        productDetails = new ProductDetails(details);

      NativeEventHandler<IStoreEventHandler> nativeHandler = NativeEventHandler<IStoreEventHandler>.FromNativeHandle(handler);
      // The same request id and flag conversions as in OnRestoreProduct apply here, and the
      // handler's answer goes back to native code.
      return nativeHandler.Handler.OnProductDetails(Utilities.ConvertValue<RequestId, IntPtr>(requestId), productId, productDetails, hasNext != 0, extraMessage);
    }


    // Convenience functions

    public IUnityRenderer Renderer
    {
      get { return m_Renderer; }
      // This writes the static field, so the value is shared with every other Delegates instance.
      set { m_Renderer = value; }
    }

    static bool IsNull(IntPtr ptr)
    {
        // Only the zero pointer counts as absent.
        return ptr == IntPtr.Zero;
    }

    public VTable GetVTable()
    {
      // Each call creates 21 new delegates and adds 21 handles to m_PinnedFunctions, and Unpin
      // releases them all together. The slot each hook lands in must match the order the native
      // side expects.
      return new VTable
      {
        Ptr00 = Pin(new Host_GetWidthDelegate(Host_GetWidth_Hook)),
        Ptr01 = Pin(new Host_GetHeightDelegate(Host_GetHeight_Hook)),
        Ptr02 = Pin(new Display_BeginSceneDelegate(Display_BeginScene_Hook)),
        Ptr03 = Pin(new Display_EndSceneDelegate(Display_EndScene_Hook)),
        Ptr04 = Pin(new Display_SetBlendModeDelegate(Display_SetBlendMode_Hook)),
        Ptr05 = Pin(new Display_CreateImageDelegate(Display_CreateImage_Hook)),
        Ptr06 = Pin(new Display_UpdateImageDelegate(Display_UpdateImage_Hook)),
        Ptr07 = Pin(new Display_DestroyImageDelegate(Display_DestroyImage_Hook)),
        Ptr08 = Pin(new Display_DrawImageDelegate(Display_DrawImage_Hook)),
        Ptr09 = Pin(new Display_DrawPrimitiveDelegate(Display_DrawPrimitive_Hook)),
        Ptr10 = Pin(new Display_DrawPrimitiveIndexedDelegate(Display_DrawPrimitiveIndexed_Hook)),
        Ptr11 = Pin(new UI_OnDismissDelegate(UI_OnDismiss_Hook)),
        Ptr12 = Pin(new UI_OnButtonPressDelegate(UI_OnButtonPress_Hook)),
        Ptr13 = Pin(new Subscription_OnWillSendDelegate(Subscription_OnWillSend_Hook)),
        Ptr14 = Pin(new Subscription_OnWasSentDelegate(Subscription_OnWasSent_Hook)),
        Ptr15 = Pin(new Subscription_OnSendFailedDelegate(Subscription_OnSendFailed_Hook)),
        Ptr16 = Pin(new Subscription_OnSendCancelledDelegate(Subscription_OnSendCancelled_Hook)),
        Ptr17 = Pin(new Subscription_OnWasResetDelegate(Subscription_OnWasReset_Hook)),
        Ptr18 = Pin(new Store_OnPurchaseFinishedDelegate(Store_OnPurchaseFinished_Hook)),
        Ptr19 = Pin(new Store_OnRestoreProductDelegate(Store_OnRestoreProduct_Hook)),
        Ptr20 = Pin(new Store_OnProductDetailsDelegate(Store_OnProductDetails_Hook)),
      };
    }

    private IntPtr Pin(Delegate function)
    {
      // This is a normal GCHandle, not a pinned one. It only keeps the delegate from being
      // collected, which is what the function pointer needs to stay valid.
      GCHandle pinnedFunction = GCHandle.Alloc(function);
      m_PinnedFunctions.Add(pinnedFunction);
      // GetFunctionPointerForDelegate returns an unmanaged entry point that invokes the delegate,
      // and that entry point is what goes into the table.
      return Marshal.GetFunctionPointerForDelegate(function);
    }

    private void Unpin()
    {
      // Every handle is freed once and the list is then cleared, so a later Unpin frees nothing
      // twice.
      foreach (GCHandle pinnedFunction in m_PinnedFunctions)
        pinnedFunction.Free();
      m_PinnedFunctions.Clear();
    }


    // Delegate signatures for the native callbacks
    public delegate void Display_BeginSceneDelegate();
    /// <summary>
    /// Each delegate type fixes how its callback is marshalled and must match the native signature
    /// for its slot. String parameters arrive as managed strings converted by the marshaller.
    /// </summary>
    public delegate IntPtr Display_CreateImageDelegate(int width, int height, int format, IntPtr data, int size);
    public delegate void Display_DestroyImageDelegate(IntPtr image);
    public delegate void Display_DrawImageDelegate(IntPtr image, Matrix4 matrix, Rect rect, Color color);
    public delegate void Display_DrawPrimitiveDelegate(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount);
    public delegate void Display_DrawPrimitiveIndexedDelegate(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount, IntPtr indices, int indexCount);
    public delegate void Display_EndSceneDelegate();
    public delegate void Display_SetBlendModeDelegate(int mode);
    public delegate bool Display_UpdateImageDelegate(IntPtr image, Rect rect, IntPtr data, int size);
    public delegate int Host_GetHeightDelegate();
    public delegate int Host_GetWidthDelegate();
    /// <summary>
    /// The store callbacks return bool to native code and take hasNext as an int flag rather than a
    /// bool.
    /// </summary>
    public delegate bool Store_OnProductDetailsDelegate(IntPtr handler, IntPtr requestId, string productId, IntPtr details, int hasNext, string extraMessage);
    public delegate void Store_OnPurchaseFinishedDelegate(IntPtr handler, IntPtr requestId, string productId, int type, string extraMessage);
    public delegate bool Store_OnRestoreProductDelegate(IntPtr handler, IntPtr requestId, string productId, int hasNext, string extraMessage);
    public delegate void Subscription_OnSendCancelledDelegate(IntPtr handler);
    public delegate void Subscription_OnSendFailedDelegate(IntPtr handler, string error);
    public delegate void Subscription_OnWasResetDelegate(IntPtr handler);
    public delegate void Subscription_OnWasSentDelegate(IntPtr handler);
    public delegate void Subscription_OnWillSendDelegate(IntPtr handler);
    public delegate void UI_OnButtonPressDelegate(IntPtr handler, string id);
    public delegate void UI_OnDismissDelegate(IntPtr handler);
  }
}
