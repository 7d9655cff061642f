namespace EvneNor.Bridge.API
{
  public interface IStoreEventHandler
  {
    void OnPurchaseFinished(RequestId requestId, string productId, PurchaseRequestState state, string extraMessage);
    /// <summary>
    /// Returns false to stop the restore before the next product.
    /// </summary>
    bool OnRestoreProduct(RequestId requestId, string productId, bool hasNext, string extraMessage);
    bool OnProductDetails(RequestId requestId, string productId, IProductDetails details, bool hasNext, string extraMessage);
  }
}
