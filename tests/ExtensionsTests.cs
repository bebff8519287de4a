/*
 * Checks that ConvertToInt turns DBNull, null, blank text and a decimal string such as "4.2" into
 * 0, and plain digits into their value.
 */
using System;
using Xunit;

namespace Dimmer.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void ConvertToInt_GivesTheParsedIntElseZero()
        {
            Assert.Equal(0, DBNull.Value.ConvertToInt());
            Assert.Equal(0, ((object)null).ConvertToInt());
            Assert.Equal(0, " ".ConvertToInt());
            Assert.Equal(42, "42".ConvertToInt());
            Assert.Equal(0, "4.2".ConvertToInt());
        }
    }
}
