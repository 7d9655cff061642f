/*
 * Tests the bridge singleton, client initialization, sub-object caching, disposal and the
 * Utilities helpers. The Collection names fix the run order through Harness: nothing may
 * initialize before the first collection, the client tests share the second with StoreTests, and
 * disposal runs last because it leaves the bridge without a client. UtilitiesTests touches no
 * client state.
 */
using EvneNor.Bridge.API;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace EvneNor.Bridge.Tests
{
  /// <summary>
  /// Must run first, while the process-wide client has never been initialized.
  /// </summary>
  [Collection("1 Before Initialize")]
  public class BeforeInitializeTests
  {
    [Fact]
    public void NothingIsHadBeforeInitialize()
    {
      IClient client = EvneNorBridge.Instance.Client;
      Assert.Null(client.Newsletter);
      Assert.Null(client.TellAFriend);
      Assert.Null(client.Rating);
      Assert.Null(client.Reporting);
      Assert.Null(client.Store);
      Assert.Null(client.StoreInfo);
      // Before Initialize the UI factories also return null, not a UI.
      Assert.Null(client.CreateDashboard());
      Assert.Null(client.CreateMoreGames());
    }
  }

  [Collection("2 Client")]
  public class ClientTests
  {
    [Fact]
    public void TheBridgeIsOneAndKeepsItsControl()
    {
      IEvneNorBridge bridge = EvneNorBridge.Instance;
      object control = new object();
      bridge.Control = control;
      // Instance returns one object, and Control hands back the exact object stored.
      Assert.Same(bridge, EvneNorBridge.Instance);
      Assert.Same(control, EvneNorBridge.Instance.Control);
      Assert.Same(bridge.Client, EvneNorBridge.Instance.Client);
      Assert.NotNull(bridge.Client);
    }

    [Fact]
    public void InitializeNeedsAGameId()
    {
      IClient client = EvneNorBridge.Instance.Client;
      Recorder recorder = new Recorder();
      // Both overloads refuse an empty game id; what recorder receives is not checked here.
      Assert.False(client.Initialize(recorder, "", "data", "cache", Harness.Assets));
      Assert.False(client.Initialize(recorder, "", "en", "data", "cache", Harness.Assets));
      Assert.True(client.Initialize(recorder, "test-game", "data", "cache", Harness.Assets));
      Assert.True(client.Initialize(recorder, "test-game", "en", "data", "cache", Harness.Assets));
    }

    [Fact]
    public void InitializeCreatesTheImageAndScenesReachTheRenderer()
    {
      IClient client = EvneNorBridge.Instance.Client;
      Recorder recorder = new Recorder();
      client.Initialize(recorder, "test-game", "data", "cache", Harness.Assets);
      // Only the last three calls are checked, so Initialize may reach the renderer earlier; it
      // reads Width and Height before it creates the image.
      Assert.Equal(new[] { "Width", "Height", "CreateImage" }, recorder.Calls.TakeLast(3));
      recorder.Calls.Clear();
      client.BeginScene();
      client.EndScene();
      Assert.Equal(new[] { "BeginScene", "EndScene" }, recorder.Calls);
    }

    [Fact]
    public void TheSubObjectsAreFetchedOnce()
    {
      IClient client = Harness.Start(new Recorder());
      Assert.NotNull(client.Newsletter);
      Assert.NotSame(client.Newsletter, client.TellAFriend);
      Assert.Same(client.Newsletter, client.Newsletter);
      Assert.Same(client.TellAFriend, client.TellAFriend);
      // The ?? throw turns a null property into a failure, since Assert.Same(null, null) would
      // pass.
      Assert.Same(client.Rating ?? throw new Exception(), client.Rating);
      Assert.Same(client.Reporting ?? throw new Exception(), client.Reporting);
      Assert.Same(client.Store ?? throw new Exception(), client.Store);
      Assert.Same(client.StoreInfo ?? throw new Exception(), client.StoreInfo);
    }
  }

  /// <summary>
  /// Named to sort last, since Dispose leaves the bridge with no Client for any later test.
  /// </summary>
  [Collection("3 Dispose")]
  public class DisposeTests
  {
    [Fact]
    public void DisposeFinalizesOnce()
    {
      Recorder recorder = new Recorder();
      IClient client = Harness.Start(recorder);
      EvneNorBridge.Instance.Dispose();
      // Dispose destroys the one image made at Start and makes no other renderer call; Start
      // cleared the earlier calls.
      Assert.Equal(new[] { "DestroyImage " + recorder.Image }, recorder.Calls);
      Assert.Null(EvneNorBridge.Instance.Client);
      EvneNorBridge.Instance.Dispose();
      client.Dispose();
      // A second bridge Dispose and a Dispose of the old client reference add no renderer calls.
      Assert.Single(recorder.Calls);
    }
  }

  public class UtilitiesTests
  {
    [Fact]
    public void ConvertValueReadsTheSameBytes()
    {
      // 1.0f has the IEEE 754 bit pattern 0x3F800000, which is read back unchanged as an int.
      Assert.Equal(0x3F800000, Utilities.ConvertValue<int, float>(1.0f));
    }

    [Fact]
    public void CopyMemoryCopiesSizeBytes()
    {
      IntPtr source = Marshal.AllocHGlobal(4), dest = Marshal.AllocHGlobal(4);
      Marshal.WriteInt32(source, 0x01020304);
      Marshal.WriteInt32(dest, 0);
      Utilities.CopyMemory(dest, source, 3);
      // On a little-endian machine source holds bytes 04 03 02 01; copying 3 of them into a zeroed
      // dest gives 04 03 02 00, which reads as 0x00020304.
      Assert.Equal(BitConverter.IsLittleEndian ? 0x00020304 : 0x01020300, Marshal.ReadInt32(dest));
      Marshal.FreeHGlobal(source);
      Marshal.FreeHGlobal(dest);
    }

    [Fact]
    public void RequestIdsEqualByTheirHandle()
    {
      RequestId zero = Utilities.ConvertValue<RequestId, IntPtr>(IntPtr.Zero);
      RequestId five = Utilities.ConvertValue<RequestId, IntPtr>(new IntPtr(5));
      Assert.True(RequestId.Empty == zero);
      Assert.False(RequestId.Empty != zero);
      Assert.True(RequestId.Empty.Equals(zero));
      Assert.True(five != zero);
      Assert.False(five == zero);
      Assert.False(five.Equals(zero));
      // A RequestId never equals a bare IntPtr, even one with the same handle.
      Assert.False(zero.Equals(IntPtr.Zero));
    }
  }
}
