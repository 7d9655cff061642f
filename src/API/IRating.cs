/*
 * Rating object returned by the client; it declares no members.
 */
namespace EvneNor.Bridge.API
{
  public interface IRating
  {
  }
}
