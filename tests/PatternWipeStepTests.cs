/*
 * Checks that PatternWipeStep keeps its byte array and its bit collection in step: setting Pattern
 * builds the bits, and each bit edit rewrites Pattern. It also checks the step's short hex text
 * and its change flag, and the text of a RandomSequenceWipeStep.
 */
using System.Collections.ObjectModel;
using SettingsConfiguration.CustomMethodConfigure;
using SettingsConfiguration.MethodConfigure;
using Xunit;

namespace SettingsConfiguration.Tests
{
    public class PatternWipeStepTests
    {
        [Fact]
        public void BitEditsRewriteThePatternBytes()
        {
            var step = new PatternWipeStep { Pattern = new byte[] { 0x01, 0xA0 } };
            // Eight bits a byte, so two bytes give 16 bits.
            Assert.Equal(16, step.PatternAsCollection.Count);
            // Least significant bit first: 0x01 sets bit 0, 0xA0 bits 13 and 15.
            Assert.True(step.PatternAsCollection[0].Value);
            Assert.False(step.PatternAsCollection[1].Value);
            Assert.True(step.PatternAsCollection[13].Value);
            Assert.True(step.PatternAsCollection[15].Value);

            // Bit 1 is the second-lowest bit of byte 0, so setting it turns 0x01 into 0x03.
            // ReplaceBitAtIndex and the bit's setter both write back.
            step.PatternAsCollection[1].Value = true;
            Assert.Equal(new byte[] { 0x03, 0xA0 }, step.Pattern);
            step.ReplaceBitAtIndex(false, 0);
            Assert.Equal(new byte[] { 0x02, 0xA0 }, step.Pattern);
            step.PatternAsCollection[0].Value = true;
            Assert.Equal(new byte[] { 0x03, 0xA0 }, step.Pattern);
            // A 17th bit starts a third byte in its lowest bit, giving 0x01.
            step.AddBitToCollection(true);
            Assert.Equal(new byte[] { 0x03, 0xA0, 0x01 }, step.Pattern);
            Assert.Equal(" 03 A0 01 ", step.ToString());

            // A new empty collection starts the pattern over: one true bit gives the single byte
            // 0x01.
            step.PatternAsCollection = new ObservableCollection<SmartBool>();
            step.AddBitToCollection(true);
            Assert.Equal(new byte[] { 0x01 }, step.Pattern);
        }

        [Fact]
        public void ToStringShowsAtMostFiveBytes()
        {
            Assert.Equal(" 01 02 03 04 05 ", new PatternWipeStep { Pattern = new byte[] { 1, 2, 3, 4, 5 } }.ToString());
            // With six bytes, the first five are shown, then " ... " in place of the rest.
            Assert.Equal(" 0F A0 01 02 03 ... ", new PatternWipeStep { Pattern = new byte[] { 0x0F, 0xA0, 1, 2, 3, 4 } }.ToString());
        }

        [Fact]
        public void HaveChangesOnlyAfterAnEdit()
        {
            var step = new PatternWipeStep();
            Assert.False(step.HaveChanges);
            // One bit still takes a whole byte: a single false bit gives 0x00 and marks a change.
            step.AddBitToCollection(false);
            Assert.True(step.HaveChanges);
            Assert.Equal(new byte[] { 0x00 }, step.Pattern);
        }

        [Fact]
        public void RandomPassShowsTheResourceText()
        {
            var step = new RandomSequenceWipeStep();
            Assert.True(step.IsRandomStep);
            Assert.Equal("Random", step.ToString());
        }
    }
}
