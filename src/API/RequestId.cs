/*
 * Wraps a native request handle as a value compared only by that handle, so Equals, GetHashCode
 * and both operators always agree.
 */
using System;
using System.Runtime.InteropServices;

namespace EvneNor.Bridge.API
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct RequestId
  {
    IntPtr Handle;
    /// <summary>
    /// Empty is the zero handle, made by reading the bytes of IntPtr.Zero back as a RequestId
    /// through Utilities.ConvertValue.
    /// </summary>
    public static RequestId Empty = Utilities.ConvertValue<RequestId, IntPtr>(IntPtr.Zero);

    public override bool Equals(object obj)
    {
      if (obj == null || GetType() != obj.GetType())
        return false;

      RequestId other = (RequestId)obj;
      return Handle == other.Handle;
    }

    public override int GetHashCode()
    {
      return Handle.GetHashCode();
    }

    public static bool operator !=(RequestId value1, RequestId value2)
    {
      return value1.Handle != value2.Handle;
    }

    public static bool operator ==(RequestId value1, RequestId value2)
    {
      return value1.Handle == value2.Handle;
    }
  }
}
