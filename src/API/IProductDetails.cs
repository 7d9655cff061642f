/*
 * Read-only text fields for one product's store details, price included.
 */
namespace EvneNor.Bridge.API
{
  public interface IProductDetails
  {
    string Title { get; }
    string Description { get; }
    string Price { get; }
  }
}
