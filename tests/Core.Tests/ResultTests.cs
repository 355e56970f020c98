/*
 * Tests for the Result types. An exception or a string converts implicitly to a failed Result
 * whose ToString and string cast give the message, and a value converts to a succeeded Result<T>.
 * A new Result and Result.Successfully both succeed. ToFailded and ToSuccessed switch state, and
 * success leaves an empty message. A typed failure keeps its exception and a default Value: 0 or
 * null.
 */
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

        [Fact]
        public void StateChangesAndTypedFailures()
        {
            Result result = new Result().ToFailded("lost");
            Assert.Equal("lost", result.ToString());
            Assert.True(result.ToSuccessed().IsSucceed);
            Assert.Equal(string.Empty, result.ToString());
            Result<int> failed = new TimeoutException("late");
            Assert.True(failed.IsFailed && failed.Value == 0 && failed.Exception is TimeoutException);
            StringResult text = new StringResult("ok");
            StringResult broken = new FormatException("bad");
            Assert.True(text.IsSucceed && text.Value == "ok" && broken.IsFailed && broken.Value == null);
        }
    }
}
