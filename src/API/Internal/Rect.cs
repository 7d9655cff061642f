/*
 * Four sequential floats, origin then size, marshalled by value into UpdateImage and DrawImage.
 */
using System.Runtime.InteropServices;

namespace EvneNor.Bridge.API.Internal
{
  [StructLayout(LayoutKind.Sequential)]
  public struct Rect
  {
    public float X;
    public float Y;
    public float Width;
    public float Height;
  }
}
