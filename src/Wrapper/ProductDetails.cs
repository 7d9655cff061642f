/*
 * Wraps a native product details handle; each property read calls the native getter and decodes
 * its UTF-8 result again, with nothing cached.
 */
using EvneNor.Bridge.API;
using System;

namespace EvneNor.Bridge.Wrapper
{
  internal class ProductDetails : IProductDetails
  {
    /// <summary>
    /// Handle from the details reply, stored as given.
    /// </summary>
    IntPtr m_Native;

    public ProductDetails(IntPtr native)
    {
      m_Native = native;
    }

    public string Title
    {
      get { return Utilities.StringFromNativeUtf8(Natives.ProductDetails_GetTitle(m_Native)); }
    }

    public string Description
    {
      get { return Utilities.StringFromNativeUtf8(Natives.ProductDetails_GetDescription(m_Native)); }
    }

    public string Price
    {
      get { return Utilities.StringFromNativeUtf8(Natives.ProductDetails_GetPrice(m_Native)); }
    }
  }
}
