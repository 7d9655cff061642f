using System.Runtime.InteropServices;

namespace EvneNor.Bridge.API.Internal
{
  /// <summary>
  /// Row by row: Mrc is row r, column c.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct Matrix4
  {
    public float M00, M01, M02, M03;
    public float M10, M11, M12, M13;
    public float M20, M21, M22, M23;
    public float M30, M31, M32, M33;
  }
}
