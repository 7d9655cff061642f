namespace EvneNor.Bridge.API
{
  /// <summary>
  /// Each request returns its id; the replies reach eventHandler during a later Client.Update and
  /// carry the same id.
  /// </summary>
  public interface IStore
  {
    RequestId Purchase(string productId, IStoreEventHandler eventHandler);
    RequestId RestoreProducts(IStoreEventHandler eventHandler);
    RequestId RequestProductDetails(string productId, IStoreEventHandler eventHandler);
  }
}
