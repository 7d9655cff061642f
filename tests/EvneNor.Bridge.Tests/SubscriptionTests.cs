using EvneNor.Bridge.API;
using System;
using Xunit;

namespace EvneNor.Bridge.Tests
{
  [Collection("2 Client")]
  public class SubscriptionTests
  {
    [Theory]
    [InlineData("player@example.com", "OnWasSent")]
    [InlineData("player.example.com", "OnSendFailed The address has no '@'.")]
    [InlineData("", "OnSendCancelled")]
    public void SendRepliesOnTheNextUpdate(string address, string outcome)
    {
      Recorder recorder = new Recorder();
      IClient client = Harness.Start(recorder);
      client.Newsletter.Send(address, recorder);
      Assert.Empty(recorder.Calls);
      // The cache holds native handlers weakly: the subscription must keep them.
      GC.Collect();
      client.Update();
      Assert.Equal(new[] { "OnWillSend", outcome }, recorder.Calls);
    }

    [Fact]
    public void ResetRepliesWasReset()
    {
      Recorder recorder = new Recorder();
      IClient client = Harness.Start(recorder);
      client.Newsletter.Reset(recorder);
      client.Update();
      Assert.Equal(new[] { "OnWasReset" }, recorder.Calls);
    }

    [Fact]
    public void TellAFriendReachesItsOwnHandler()
    {
      Recorder newsletterHandler = new Recorder(), tellAFriendHandler = new Recorder();
      IClient client = Harness.Start(newsletterHandler);
      client.Newsletter.Reset(newsletterHandler);
      client.TellAFriend.Send("friend@example.com", tellAFriendHandler);
      client.Update();
      Assert.Equal(new[] { "OnWasReset" }, newsletterHandler.Calls);
      Assert.Equal(new[] { "OnWillSend", "OnWasSent" }, tellAFriendHandler.Calls);
    }
  }
}
