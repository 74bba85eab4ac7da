/*
 * Checks that StringDecoder.Decode applied twice with one key returns the original text, and that
 * one key gives a repeatable result while two different keys give different results.
 */
using Xunit;

namespace SCS900.Tests
{
   public class DriverRulesTests
   {
      [Fact]
      public void DecodingTwiceWithTheSameKeyGivesTheTextBack()
      {
         string coded = StringDecoder.Decode("Backsight", 61661);
         Assert.NotEqual("Backsight", coded);
         Assert.Equal("Backsight", StringDecoder.Decode(coded, 61661));
      }

      [Fact]
      public void KeysWhoseCodedTextIsLostStayApart()
      {
         Assert.Equal(StringDecoder.Decode("", 57641), StringDecoder.Decode("", 57641));
         Assert.NotEqual(StringDecoder.Decode("", 57641), StringDecoder.Decode("", 57882));
      }
   }
}
