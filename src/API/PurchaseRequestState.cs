/*
 * Outcome carried by a purchase reply; implicit values are Succeeded 0, Failed 1, Cancelled 2.
 */
namespace EvneNor.Bridge.API
{
  public enum PurchaseRequestState
  {
    Succeeded,
    Failed,
    Cancelled
  }
}
