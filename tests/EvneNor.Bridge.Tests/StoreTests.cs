/*
 * Tests purchases, restores and detail requests against the catalogue that Harness writes. xunit
 * makes a new instance for each test, so the constructor restarts the client with a fresh
 * Recorder. Every test therefore begins with nothing paid and an empty log.
 */
using EvneNor.Bridge.API;
using System;
using Xunit;

namespace EvneNor.Bridge.Tests
{
  [Collection("2 Client")]
  public class StoreTests
  {
    Recorder m_Recorder = new Recorder();
    IClient m_Client;

    public StoreTests()
    {
      m_Client = Harness.Start(m_Recorder);
    }

    [Fact]
    public void APurchaseFailsUnlessPaid()
    {
      RequestId unpaid = m_Client.Store.Purchase("gold", m_Recorder);
      RequestId unknown = m_Client.Store.Purchase("silver", m_Recorder);
      // Collecting before Update checks that the wrappers for pending replies stay reachable
      // through Store's set and are not lost from the cache's weak hold.
      GC.Collect();
      m_Client.Update();
      // Marked paid only after the first Update, so the first gold purchase has already failed.
      Harness.EvneNorStub_SetPaid("gold");
      RequestId paid = m_Client.Store.Purchase("gold", m_Recorder);
      m_Client.Update();
      // The success reply has an empty extraMessage, hence the trailing space.
      Assert.Equal(new[] {
        "OnPurchaseFinished gold Failed The product is not paid.",
        "OnPurchaseFinished silver Failed The product is not in the catalogue.",
        "OnPurchaseFinished gold Succeeded " }, m_Recorder.Calls);
      Assert.True(unpaid != RequestId.Empty && unpaid != unknown && unknown != paid);
      Assert.True(m_Recorder.RequestIds[0] == unpaid && m_Recorder.RequestIds[1] == unknown && m_Recorder.RequestIds[2] == paid);
    }

    [Fact]
    public void RestoreRepliesEachPaidProduct()
    {
      // With nothing paid, a restore replies once, with a null product id and hasNext false.
      RequestId none = m_Client.Store.RestoreProducts(m_Recorder);
      m_Client.Update();
      Harness.EvneNorStub_SetPaid("gold");
      Harness.EvneNorStub_SetPaid("gems");
      m_Client.Store.RestoreProducts(m_Recorder);
      m_Client.Update();
      // With false returned from the first reply, the third restore stops after gold and gems gets
      // no reply.
      m_Recorder.KeepRestoring = false;
      m_Client.Store.RestoreProducts(m_Recorder);
      m_Client.Update();
      Assert.Equal(new[] {
        "OnRestoreProduct null False",
        "OnRestoreProduct gold True", "OnRestoreProduct gems False",
        "OnRestoreProduct gold True" }, m_Recorder.Calls);
      Assert.True(m_Recorder.RequestIds[0] == none);
    }

    [Fact]
    public void DetailsComeFromTheCatalogue()
    {
      RequestId known = m_Client.Store.RequestProductDetails("gems", m_Recorder);
      m_Client.Update();
      Assert.True(m_Recorder.RequestIds[0] == known);
      Assert.Equal(new[] { "Gem pack", "A bag of gems.", "1.99" }, new[] { m_Recorder.Details.Title, m_Recorder.Details.Description, m_Recorder.Details.Price });
      m_Client.Store.RequestProductDetails("silver", m_Recorder);
      m_Client.Update();
      // An unknown product still gets a reply, but its details are null.
      Assert.Null(m_Recorder.Details);
    }
  }
}
