/*
 * Callbacks for the result of a send: will send, sent, failed, cancelled, or reset.
 */
namespace EvneNor.Bridge.API
{
  public interface ISubscriptionEventHandler
  {
    void OnWillSend();
    void OnWasSent();
    void OnSendFailed(string error);
    void OnSendCancelled();
    void OnWasReset();
  }
}
