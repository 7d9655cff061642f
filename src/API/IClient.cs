using EvneNor.Bridge.API.Internal;
using System;

namespace EvneNor.Bridge.API
{
  /// <summary>
  /// The client of the native SDK. Initialize it once with the game's renderer, then drive it with
  /// the game's frames and lifecycle events.
  /// </summary>
  public interface IClient : IDisposable
  {
    bool Initialize(IUnityRenderer renderer, string gameId, string dataDir, string cacheDir, string assetsDir);
    bool Initialize(IUnityRenderer renderer, string gameId, string langId, string dataDir, string cacheDir, string assetsDir);
    void Update();
    void Pause();
    void Resume();
    void BeginScene();
    void EndScene();
    IUI CreateDashboard();
    IUI CreateMoreGames();
    ISubscription Newsletter { get; }
    ISubscription TellAFriend { get; }
    IRating Rating { get; }
    IReporting Reporting { get; }
    IStore Store { get; }
    IStoreInfo StoreInfo { get; }
  }
}
