using EvneNor.Bridge.API;

namespace EvneNor.Bridge
{
  /*!
    Root bridge instance. Only one instance of this class exists at any one time since
    the library can only be initialised once. A bridge can then be created at any stage as long
    as the library has not been shut down and the correct lifecycle events are propagated from
    the parent app.
  */
  public class EvneNorBridge
  {
    // Private constructor. Use EvneNorBridge.Instance to access the root instance.
    EvneNorBridge() { }

    /// <summary>
    /// Created eagerly by the type initializer, so the native delegate table is installed the first
    /// time this type is touched.
    /// </summary>
    static IEvneNorBridge m_Instance = new EvneNor.Bridge.Generic.EvneNorBridge();
    public static IEvneNorBridge Instance { get { return m_Instance; } }
  }
}
