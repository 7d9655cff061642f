/*
 * Sets up xunit so tests run one at a time and collections run in name order, and supplies the
 * shared fixtures. Harness makes a temporary directory holding a product catalogue and restarts
 * the client with a given Recorder. Recorder logs each renderer and handler call as a string in
 * Calls, so tests can compare exact sequences. Extra native imports let tests press buttons,
 * dismiss UI and mark products paid.
 */
using EvneNor.Bridge.API;
using EvneNor.Bridge.API.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using Xunit.Abstractions;

// The native callback table and the renderer are process-wide, and the bridge is one: the tests
// run one at a time, collection by collection in the order of their names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("EvneNor.Bridge.Tests.CollectionsByName", "EvneNor.Bridge.Tests")]

namespace EvneNor.Bridge.Tests
{
  /// <summary>
  /// Sorts by DisplayName with ordinal comparison, so "1 Before Initialize" runs before "2 Client"
  /// and "3 Dispose"; digits sort before letters.
  /// </summary>
  public class CollectionsByName : ITestCollectionOrderer
  {
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
    {
      return testCollections.OrderBy(collection => collection.DisplayName, StringComparer.Ordinal);
    }
  }

  static class Harness
  {
    /// <summary>
    /// A new, uniquely named temporary directory per process, which Start uses for data, cache and
    /// assets alike.
    /// </summary>
    public static readonly string Assets = Directory.CreateTempSubdirectory("evnenor").FullName;

    static Harness()
    {
      // The field initializer has created Assets before this runs. Each line is
      // id|title|description|price, as DetailsComeFromTheCatalogue shows for gems; silver is
      // absent, so the tests use it as the unknown product.
      File.WriteAllText(Path.Combine(Assets, "products.txt"), "gold|Gold pack|A pile of gold.|0.99\ngems|Gem pack|A bag of gems.|1.99\n");
    }

    // (Re)initializes the bridge's client, which starts the stand-in over.
    public static IClient Start(Recorder recorder)
    {
      IClient client = EvneNorBridge.Instance.Client;
      // Asserting here makes a refused initialization fail the calling test.
      Assert.True(client.Initialize(recorder, "test-game", "en", Assets, Assets, Assets));
      // Drops the renderer calls made by initialization, so each test sees only its own.
      recorder.Calls.Clear();
      return client;
    }

    // The player's taps and the billing state, which the stand-in takes from tests.
    [DllImport("EvneNorNative")] public static extern void EvneNorStub_PressButton(string id);
    [DllImport("EvneNorNative")] public static extern void EvneNorStub_Dismiss();
    /// <summary>
    /// Marks a product paid; StoreTests expect nothing paid after each Start, so paid state does
    /// not carry over between tests.
    /// </summary>
    [DllImport("EvneNorNative")] public static extern void EvneNorStub_SetPaid(string id);
  }

  /// <summary>
  /// The game's part: records what reaches the renderer and the handlers, and copies the drawn data
  /// while its pointers are valid.
  /// </summary>
  public class Recorder : IUnityRenderer, IUIEventHandler, ISubscriptionEventHandler, IStoreEventHandler
  {
    /// <summary>
    /// Static so image handles stay distinct across every Recorder in the process: 1, 2, 3 and so
    /// on.
    /// </summary>
    static int m_Images;

    public List<string> Calls = new List<string>();
    public List<RequestId> RequestIds = new List<RequestId>();
    /// <summary>
    /// Returned from OnRestoreProduct; false stops a restore after the current product.
    /// </summary>
    public bool KeepRestoring = true;
    public IntPtr Image;
    /// <summary>
    /// Overwritten by each details reply, so it reads null after a reply for an unknown product.
    /// </summary>
    public IProductDetails Details;
    public Matrix4 Matrix;
    public Rect Rect;
    public Color Color;
    public float[] Vertices;
    public byte[] Colors;
    public short[] Indices;

    public int Width { get { Calls.Add("Width"); return 800; } }
    public int Height { get { Calls.Add("Height"); return 600; } }
    public void BeginScene() { Calls.Add("BeginScene"); }
    public void EndScene() { Calls.Add("EndScene"); }
    public void SetBlendMode(int mode) { Calls.Add("SetBlendMode"); }

    public IntPtr CreateImage(int width, int height, int format, IntPtr data, int size)
    {
      Calls.Add("CreateImage");
      // Pre-increment makes the first handle 1, never zero.
      Image = new IntPtr(++m_Images);
      return Image;
    }

    public bool UpdateImage(IntPtr image, Rect rect, IntPtr data, int size)
    {
      Calls.Add("UpdateImage " + image);
      return true;
    }

    public void DestroyImage(IntPtr image) { Calls.Add("DestroyImage " + image); }

    public void DrawImage(IntPtr image, Matrix4 matrix, Rect rect, Color color)
    {
      Calls.Add("DrawImage " + image);
      Matrix = matrix;
      Rect = rect;
      Color = color;
    }

    public void DrawPrimitive(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount)
    {
      Calls.Add("DrawPrimitive " + vertexCount);
    }

    public void DrawPrimitiveIndexed(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount, IntPtr indices, int indexCount)
    {
      Calls.Add("DrawPrimitiveIndexed " + vertexCount + " " + indexCount);
      // Two floats and four colour bytes per vertex, so 4 vertices give 8 floats and 16 bytes.
      Vertices = new float[vertexCount * 2];
      Marshal.Copy(vertices, Vertices, 0, Vertices.Length);
      Colors = new byte[vertexCount * 4];
      Marshal.Copy(colors, Colors, 0, Colors.Length);
      Indices = new short[indexCount];
      // The indices are unsigned 16-bit but are stored as short, so a value above 32767 reads as
      // negative.
      Marshal.Copy(indices, Indices, 0, indexCount);
    }

    public void OnDismiss() { Calls.Add("OnDismiss"); }
    public void OnButtonPressed(string id) { Calls.Add("OnButtonPressed " + id); }
    public void OnWillSend() { Calls.Add("OnWillSend"); }
    public void OnWasSent() { Calls.Add("OnWasSent"); }
    public void OnSendFailed(string error) { Calls.Add("OnSendFailed " + error); }
    public void OnSendCancelled() { Calls.Add("OnSendCancelled"); }
    public void OnWasReset() { Calls.Add("OnWasReset"); }

    public void OnPurchaseFinished(RequestId requestId, string productId, PurchaseRequestState state, string extraMessage)
    {
      // RequestIds keeps reply order across all three store callbacks, so entry i belongs to the
      // i-th reply.
      RequestIds.Add(requestId);
      Calls.Add("OnPurchaseFinished " + productId + " " + state + " " + extraMessage);
    }

    public bool OnRestoreProduct(RequestId requestId, string productId, bool hasNext, string extraMessage)
    {
      RequestIds.Add(requestId);
      Calls.Add("OnRestoreProduct " + (productId ?? "null") + " " + hasNext);
      return KeepRestoring;
    }

    public bool OnProductDetails(RequestId requestId, string productId, IProductDetails details, bool hasNext, string extraMessage)
    {
      RequestIds.Add(requestId);
      Details = details;
      Calls.Add("OnProductDetails " + productId + " " + extraMessage);
      return true;
    }
  }
}
