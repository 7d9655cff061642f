using System;

namespace EvneNor.Bridge.API
{
  /// <summary>
  /// The root bridge, reached through EvneNorBridge.Instance.
  /// </summary>
  public interface IEvneNorBridge : IDisposable
  {
    object Control { get; set; }
    IClient Client { get; }
  }
}
