/*
 * Runs the bridge end to end against the native library and prints each call that reaches the game
 * side. Main sets the control, initializes the client with a Game as renderer, then issues UI,
 * subscription and store requests. Frame wraps Update in a scene, and the queued replies reach the
 * Game handlers during Update. Each request gets its own named Game, so the printed name shows
 * which handler a reply reached. Dispose comes last, and the final line shows whether the bridge
 * still has a client.
 */
using EvneNor.Bridge;
using EvneNor.Bridge.API;
using EvneNor.Bridge.API.Internal;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EvneNor.Bridge.Example
{
  /// <summary>
  /// The game's part: a renderer and handlers that print what reaches them.
  /// </summary>
  class Game : IUnityRenderer, IUIEventHandler, ISubscriptionEventHandler, IStoreEventHandler
  {
    /// <summary>
    /// Prefix for every printed line, so output from the several Game instances in Main can be told
    /// apart.
    /// </summary>
    string m_Name;

    public Game(string name)
    {
      m_Name = name;
    }

    void Print(string what)
    {
      Console.WriteLine("  " + m_Name + ": " + what);
    }

    public int Width { get { Print("Width 800"); return 800; } }
    public int Height { get { Print("Height 600"); return 600; } }
    public void BeginScene() { Print("BeginScene"); }
    public void EndScene() { Print("EndScene"); }
    public void SetBlendMode(int mode) { Print("SetBlendMode " + mode); }

    /// <summary>
    /// Returns handle 1 for each image without keeping its pixels; native code passes this handle
    /// back to UpdateImage, DrawImage and DestroyImage.
    /// </summary>
    public IntPtr CreateImage(int width, int height, int format, IntPtr data, int size)
    {
      Print("CreateImage " + width + "x" + height + ", format " + format + ", " + size + " bytes");
      return new IntPtr(1);
    }

    public bool UpdateImage(IntPtr image, Rect rect, IntPtr data, int size)
    {
      Print("UpdateImage " + image + " " + rect.Width + "x" + rect.Height + ", " + size + " bytes");
      return true;
    }

    public void DestroyImage(IntPtr image) { Print("DestroyImage " + image); }

    public void DrawImage(IntPtr image, Matrix4 matrix, Rect rect, Color color)
    {
      Print("DrawImage " + image + " at " + rect.X + "," + rect.Y + " " + rect.Width + "x" + rect.Height
        + ", colour " + color.R + "," + color.G + "," + color.B + "," + color.A + ", scale " + matrix.M00 + "," + matrix.M11);
    }

    public void DrawPrimitive(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount)
    {
      Print("DrawPrimitive " + vertexCount + " vertices, first at " + Vertex(vertices, 0));
    }

    public void DrawPrimitiveIndexed(IntPtr image, Matrix4 matrix, IntPtr vertices, IntPtr texCoords, IntPtr colors, int vertexCount, IntPtr indices, int indexCount)
    {
      Print("DrawPrimitiveIndexed " + vertexCount + " vertices, " + indexCount + " indices, last at " + Vertex(vertices, Marshal.ReadInt16(indices, 2 * (indexCount - 2))));
    }

    /// <summary>
    /// Reads the vertex at position index as two floats at byte offset 8 * index, since each vertex
    /// is 2 floats of 4 bytes; index 3 reads bytes 24 to 31.
    /// </summary>
    static string Vertex(IntPtr vertices, int index)
    {
      float[] xy = new float[2];
      Marshal.Copy(vertices + 8 * index, xy, 0, 2);
      return xy[0] + "," + xy[1];
    }

    public void OnDismiss() { Print("OnDismiss"); }
    public void OnButtonPressed(string id) { Print("OnButtonPressed " + id); }
    public void OnWillSend() { Print("OnWillSend"); }
    public void OnWasSent() { Print("OnWasSent"); }
    public void OnSendFailed(string error) { Print("OnSendFailed: " + error); }
    public void OnSendCancelled() { Print("OnSendCancelled"); }
    public void OnWasReset() { Print("OnWasReset"); }

    public void OnPurchaseFinished(RequestId requestId, string productId, PurchaseRequestState state, string extraMessage)
    {
      Print("OnPurchaseFinished " + productId + ": " + state + " " + extraMessage);
    }

    public bool OnRestoreProduct(RequestId requestId, string productId, bool hasNext, string extraMessage)
    {
      // productId is null when nothing is paid, as the store tests expect; returning true lets the
      // restore go on to the next product.
      Print("OnRestoreProduct " + (productId ?? "(nothing to restore)") + (hasNext ? ", more to come" : ""));
      return true;
    }

    public bool OnProductDetails(RequestId requestId, string productId, IProductDetails details, bool hasNext, string extraMessage)
    {
      // details is null for a product outside the catalogue, so extraMessage is printed in place
      // of the fields.
      Print("OnProductDetails " + productId + ": " + (details == null ? "none, " + extraMessage : details.Title + ", " + details.Description + ", " + details.Price));
      return true;
    }
  }

  class Program
  {
    // The stand-in's own entry point for the player's taps, which a real device would give.
    [DllImport("EvneNorNative")] static extern void EvneNorStub_PressButton(string id);
    [DllImport("EvneNorNative")] static extern void EvneNorStub_Dismiss();

    /// <summary>
    /// Shared by Frame and Main, and set once from bridge.Client before the first Frame.
    /// </summary>
    static IClient m_Client;

    /// <summary>
    /// Replies to the subscription and store requests reach their handlers only inside Update, so
    /// each batch of requests below is followed by a Frame.
    /// </summary>
    static void Frame()
    {
      Console.WriteLine("frame");
      m_Client.BeginScene();
      m_Client.Update();
      m_Client.EndScene();
    }

    static void Main()
    {
      IEvneNorBridge bridge = EvneNorBridge.Instance;
      // Control takes any object; the tests show the same object is read back.
      bridge.Control = "main window";
      Console.WriteLine("Control: " + bridge.Control);
      m_Client = bridge.Client;
      Game game = new Game("game");
      string assets = Path.Combine(AppContext.BaseDirectory, "assets");
      string data = Path.GetTempPath();

      Console.WriteLine("Initialize with an empty game id");
      // Uses the overload without a language, and the tests expect an empty game id to be refused,
      // so the next call is the one that initializes; the temp path serves as both data and cache
      // directory.
      Console.WriteLine(m_Client.Initialize(game, "", data, data, assets) ? "initialized" : "refused");
      Console.WriteLine("Initialize with game id example-game");
      Console.WriteLine(m_Client.Initialize(game, "example-game", "en", data, data, assets) ? "initialized" : "refused");
      Frame();
      // The Frame between Pause and Resume shows what reaches the renderer while paused.
      m_Client.Pause();
      Console.WriteLine("paused");
      Frame();
      m_Client.Resume();
      Console.WriteLine("resumed");
      // Only prints whether each sub-object exists; before Initialize the tests expect all of them
      // to be null.
      Console.WriteLine("Rating: " + (m_Client.Rating != null) + ", Reporting: " + (m_Client.Reporting != null) + ", StoreInfo: " + (m_Client.StoreInfo != null));

      Console.WriteLine("Dashboard");
      // dashboard stays referenced in Main for the rest of the run, as IUI asks while a UI is
      // shown.
      IUI dashboard = m_Client.CreateDashboard();
      dashboard.Show(new Game("dashboard"));
      Frame();
      // Sends the taps a player would make straight into the native library; what they cause is
      // printed by the dashboard Game.
      EvneNorStub_PressButton("play");
      EvneNorStub_Dismiss();
      Frame();
      Console.WriteLine("More Games");
      IUI moreGames = m_Client.CreateMoreGames();
      moreGames.Show(new Game("more games"));
      Frame();
      EvneNorStub_Dismiss();

      Console.WriteLine("Newsletter and Tell a Friend");
      // Three addresses, one well formed, one without an at sign and one empty, each with a
      // handler named after it so each printed outcome can be matched to its address.
      m_Client.Newsletter.Send("player@example.com", new Game("newsletter player@example.com"));
      m_Client.Newsletter.Send("player.example.com", new Game("newsletter player.example.com"));
      m_Client.Newsletter.Send("", new Game("newsletter (empty)"));
      m_Client.TellAFriend.Send("friend@example.com", new Game("tell a friend"));
      // The Frame after the reset delivers the queued subscription outcomes.
      m_Client.Newsletter.Reset(new Game("newsletter reset"));
      Frame();

      Console.WriteLine("Store");
      Game store = new Game("store");
      // The two detail requests, the purchase and the restore share one handler, and the returned
      // request ids are not kept, so replies are told apart only by product id.
      m_Client.Store.RequestProductDetails("coins", store);
      m_Client.Store.RequestProductDetails("gems", store);
      m_Client.Store.Purchase("coins", store);
      m_Client.Store.RestoreProducts(store);
      Frame();

      // Dispose finalizes the client; the tests expect Client to read null afterwards and a second
      // Dispose to do nothing.
      bridge.Dispose();
      Console.WriteLine("disposed; Client: " + (bridge.Client == null ? "null" : "still there"));
    }
  }
}
