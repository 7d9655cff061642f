/*
 * Receives a shown UI's dismissal and the id of each pressed button.
 */
namespace EvneNor.Bridge.API
{
  public interface IUIEventHandler
  {
    void OnDismiss();
    void OnButtonPressed(string id);
  }
}
