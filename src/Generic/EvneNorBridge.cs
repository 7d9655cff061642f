/*
 * Owns the Client that is created at construction and exposes it until Dispose.
 */
using EvneNor.Bridge.API;
using EvneNor.Bridge.API.Internal;
using System;

namespace EvneNor.Bridge.Generic
{
  internal class EvneNorBridge : IDisposable, IEvneNorBridge
  {
    IClient m_Client;

    public EvneNorBridge()
    {
      // Instantiate the Client
      m_Client = new Wrapper.Client();
    }
    public object Control { get; set; }
    public IClient Client
    {
      get { return m_Client; }
    }
    public void Dispose()
    {
      if (m_Client != null)
      {
        m_Client.Dispose();
        // Nulling it makes later Dispose calls do nothing and makes Client return null.
        m_Client = null;
      }
    }
  }
}
