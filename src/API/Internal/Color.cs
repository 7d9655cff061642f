/*
 * Four sequential floats, R, G, B, A, so the struct marshals by value into DrawImage calls.
 */
using System.Runtime.InteropServices;

namespace EvneNor.Bridge.API.Internal
{
  [StructLayout(LayoutKind.Sequential)]
  public struct Color
  {
    public float R;
    public float G;
    public float B;
    public float A;
  }
}
