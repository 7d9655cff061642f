namespace EvneNor.Bridge.API
{
  /// <summary>
  /// Newsletter or Tell a Friend. The outcome reaches eventHandler during a later Client.Update.
  /// </summary>
  public interface ISubscription
  {
    void Send(string address, ISubscriptionEventHandler eventHandler);
    void Reset(ISubscriptionEventHandler eventHandler);
  }
}
