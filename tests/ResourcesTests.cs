/*
 * Checks that a format member puts its two arguments into the face-2 shot text in the order they
 * are given.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Xunit;

namespace SCS900.Tests
{
   public class ResourcesTests
   {
      [Fact]
      public void FormatMemberPutsItsArgumentsIntoTheTextInOrder()
      {
         NLSmartString text = SCS900Strings.Txt_EnterFace2_ShotFormat(NLSmartString.From(2), NLSmartString.From(3));

         Assert.Equal("Enter face 2 shot 2 of 3", text.ToString());
      }
   }
}
