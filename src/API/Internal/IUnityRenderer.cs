using System;

namespace EvneNor.Bridge.API.Internal
{
  /// <summary>
  /// The game's renderer, handed in through Client.Initialize. Native code draws its UI through it.
  /// Images are RGBA, 4 bytes a pixel (format 0). Vertices and texCoords are 2 floats a vertex,
  /// colors 4 bytes (RGBA) a vertex, indices unsigned 16-bit.
  /// </summary>
  public interface IUnityRenderer
  {
    int Width { get; }
    int Height { get; }
    void BeginScene();
    void EndScene();
    void SetBlendMode(int mode);
    IntPtr CreateImage(int width, int height, int format, IntPtr data, int size);
    bool UpdateImage(IntPtr image, Rect rect, IntPtr data, int size);
    void DestroyImage(IntPtr image);
    void DrawImage(IntPtr image, Matrix4 matrix, Rect rect, Color color);
    void DrawPrimitive(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount);
    void DrawPrimitiveIndexed(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount, IntPtr indices, int indexCount);
  }
}
