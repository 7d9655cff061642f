namespace EvneNor.Bridge.API
{
  public interface IUI
  {
    /// <summary>
    /// Shows the UI; the player's taps reach eventHandler. Keep the UI referenced while it is shown.
    /// </summary>
    void Show(IUIEventHandler eventHandler);
  }
}
