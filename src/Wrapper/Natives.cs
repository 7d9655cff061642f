/*
 * Declares the native library's exported functions through P/Invoke. Object handles from the Get
 * and Create calls, and handler handles from CreateEventHandler, become the first and last
 * arguments of the per-object functions such as UI_Show and Store_Purchase.
 */
using System;
using System.Runtime.InteropServices;

namespace EvneNor.Bridge.Wrapper
{
  /// <summary>
  /// The native SDK's entry points. Strings handed over as IntPtr are UTF-8 made by
  /// Utilities.NativeUtf8FromString; strings read back go through Utilities.StringFromNativeUtf8.
  /// </summary>
  internal static class Natives
  {
    /// <summary>
    /// The same library name is also written out in the Program and Harness imports, which must
    /// change along with it.
    /// </summary>
    const string Library = "EvneNorNative";

    [DllImport(Library)] public static extern void SetDelegates(Delegates.VTable vtable);
    /// <summary>
    /// These string parameters use default P/Invoke marshalling, not the UTF-8 IntPtr path the
    /// per-object functions use, and the bool result is marshalled as a 4-byte value.
    /// </summary>
    [DllImport(Library)] public static extern bool InitializeClient(string gameId, string langId, string dataDir, string cacheDir, string assetsDir);
    [DllImport(Library)] public static extern void FinalizeClient();
    [DllImport(Library)] public static extern void Update();
    [DllImport(Library)] public static extern void Pause();
    [DllImport(Library)] public static extern void Resume();

    /// <summary>
    /// Each returns an opaque handle that the matching wrapper class stores.
    /// </summary>
    [DllImport(Library)] public static extern IntPtr CreateDashboard();
    [DllImport(Library)] public static extern IntPtr CreateMoreGames();
    [DllImport(Library)] public static extern IntPtr GetNewsletter();
    [DllImport(Library)] public static extern IntPtr GetTellAFriend();
    [DllImport(Library)] public static extern IntPtr GetRating();
    [DllImport(Library)] public static extern IntPtr GetReporting();
    [DllImport(Library)] public static extern IntPtr GetStore();
    [DllImport(Library)] public static extern IntPtr GetStoreInfo();

    /// <summary>
    /// Returns the handle that NativeEventHandler stores as Native and that native code hands back
    /// with each callback.
    /// </summary>
    [DllImport(Library)] public static extern IntPtr CreateEventHandler();
    [DllImport(Library)] public static extern void UI_Show(IntPtr ui, IntPtr handler);
    [DllImport(Library)] public static extern void Subscription_Send(IntPtr subscription, IntPtr address, IntPtr handler);
    [DllImport(Library)] public static extern void Subscription_Reset(IntPtr subscription, IntPtr handler);
    /// <summary>
    /// productId is a caller-owned UTF-8 buffer that Store frees as soon as the call returns; the
    /// result is the request handle that becomes a RequestId.
    /// </summary>
    [DllImport(Library)] public static extern IntPtr Store_Purchase(IntPtr store, IntPtr productId, IntPtr handler);
    [DllImport(Library)] public static extern IntPtr Store_RestoreProducts(IntPtr store, IntPtr handler);
    [DllImport(Library)] public static extern IntPtr Store_RequestProductDetails(IntPtr store, IntPtr productId, IntPtr handler);
    /// <summary>
    /// Return UTF-8 pointers that ProductDetails decodes with StringFromNativeUtf8.
    /// </summary>
    [DllImport(Library)] public static extern IntPtr ProductDetails_GetTitle(IntPtr details);
    [DllImport(Library)] public static extern IntPtr ProductDetails_GetDescription(IntPtr details);
    [DllImport(Library)] public static extern IntPtr ProductDetails_GetPrice(IntPtr details);

    [DllImport(Library)] public static extern int StrLen(IntPtr str);
    [DllImport(Library)] public static extern void CopyMemory(IntPtr dest, IntPtr source, int size);
  }
}
