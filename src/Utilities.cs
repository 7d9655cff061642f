/*
 * Helpers for moving data across the native boundary: a raw memory copy, a byte-level
 * reinterpretation of one struct as another, and conversion of strings to and from zero-terminated
 * UTF-8 buffers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using EvneNor.Bridge.Wrapper;

namespace EvneNor.Bridge
{
  /// <summary>
  /// Utility methods that are generally useful throughout the library. Used internally.
  /// </summary>
  public class Utilities
  {
    public static void CopyMemory(IntPtr dest, IntPtr source, int size)
    {
      Natives.CopyMemory(dest, source, size);
    }

    public static T ConvertValue<T, U>(U value) where T : struct where U : struct
    {
      // The value is boxed and pinned so its bytes have a fixed address that PtrToStructure can
      // read as T, so T should not be larger than U.
      GCHandle pinnedValue = GCHandle.Alloc(value, GCHandleType.Pinned);
      IntPtr ptr = pinnedValue.AddrOfPinnedObject();
      T result = (T)Marshal.PtrToStructure(ptr, typeof(T));
      pinnedValue.Free();
      return result;
    }

    // Marshalling from C to C# is handled automatically by the interop:
    // http://msdn.microsoft.com/en-us/library/23acw07k.aspx
    // https://developer.xamarin.com/guides/ios/advanced_topics/interdependent_binding_projects/

    // From C#:
    internal static IntPtr NativeUtf8FromString(string managedString)
    {
      int len = Encoding.UTF8.GetByteCount(managedString);
      // One extra byte holds the zero terminator. For example, "é" encodes to 2 bytes, which gives
      // a 3-byte buffer.
      byte[] buffer = new byte[len + 1];
      Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
      buffer[len] = 0;

      // The caller owns this unmanaged copy and must release it with FreeNativeUtf8.
      IntPtr nativeUtf8 = Marshal.AllocHGlobal(buffer.Length);
      Marshal.Copy(buffer, 0, nativeUtf8, buffer.Length);
      return nativeUtf8;
    }

    // To C#:
    internal static string StringFromNativeUtf8(IntPtr ptr)
    {
      if (ptr == IntPtr.Zero)
        return null;

      int len = Natives.StrLen(ptr);
      if (len == 0)
        return string.Empty;

      byte[] buffer = new byte[len];
      Marshal.Copy(ptr, buffer, 0, len);
      return Encoding.UTF8.GetString(buffer, 0, len);
    }

    // To C: must be free'd
    internal static void FreeNativeUtf8(IntPtr utf8string)
    {
      Marshal.FreeHGlobal(utf8string);
    }
  }
}
