using System;
using Xunit;

namespace Garberex.Tests
{
    public class ResultTests
    {
        [Fact]
        public void FailedResultCarriesItsMessage()
        {
            Result fromException = new InvalidOperationException("broken");
            Result fromString = "bad input";
            Assert.True(fromException.IsFailed);
            Assert.Equal("broken", fromException.ToString());
            Assert.Equal("bad input", (string)fromString);
            Assert.False(fromString.IsSucceed);
            Assert.True(Result.Successfully.IsSucceed && new Result().IsSucceed);
            Result<int> value = 5;
            Assert.True(value.IsSucceed);
            Assert.Equal(5, value.Value);
        }
    }
}
