/*
 * Models an outcome as an optional exception: a null exception means success, and IsIgnored is a
 * separate flag that does not affect success. Result<T> adds a value and StringResult fixes it to
 * string. Their implicit conversions from Exception let a method end with catch (Exception e) {
 * return e; }. The file also holds event args for exceptions, a three-state boolean and the
 * attribute that SerializerBase.Member honours on fields.
 */
namespace System
{
    /// <summary>
    /// The outcome of an operation: succeeded, or failed with an exception. ToString gives the message.
    /// </summary>
    public interface IResult
    {
        bool IsSucceed { get; }
        bool IsIgnored { get; }
    }

    public class Result : IResult
    {
        /// <summary>
        /// Each call returns a new instance, so changing one result never affects another.
        /// </summary>
        public static Result Successfully { get { return new Result(); } }

        private Exception _Exception;
        private bool _IsIgnored;

        public Result() { }

        public Result(Exception exception) { _Exception = exception; }

        public Result(string error) : this(new Exception(error)) { }

        /// <summary>
        /// Success depends only on the exception, so an ignored result still counts as succeeded or
        /// failed.
        /// </summary>
        public bool IsSucceed { get { return _Exception == null; } }

        public bool Success { get { return IsSucceed; } }

        public bool IsFailed { get { return !IsSucceed; } }

        public bool IsIgnored
        {
            get { return _IsIgnored; }
            set { _IsIgnored = value; }
        }

        public Exception Exception { get { return _Exception; } }

        /// <summary>
        /// A succeeded result gives an empty string, never null.
        /// </summary>
        public string Message { get { return _Exception == null ? string.Empty : _Exception.Message; } }

        /// <summary>
        /// This changes this instance in place and returns it so calls can be chained.
        /// </summary>
        public Result ToFailded(Exception exception)
        {
            _Exception = exception;
            return this;
        }

        public Result ToFailded(string error) { return ToFailded(new Exception(error)); }

        public Result ToSuccessed()
        {
            // In a Result<T>, the value stays as it is.
            _Exception = null;
            return this;
        }

        public override string ToString() { return Message; }

        public static implicit operator Result(Exception exception) { return new Result(exception); }

        /// <summary>
        /// Any string converts to a failed result, so a method returning Result that returns "text"
        /// reports a failure with that message.
        /// </summary>
        public static implicit operator Result(string error) { return new Result(error); }

        /// <summary>
        /// A null result gives null, and a succeeded one gives an empty string.
        /// </summary>
        public static explicit operator string(Result result) { return result == null ? null : result.ToString(); }
    }

    public class Result<T> : Result
    {
        /// <summary>
        /// This is protected so that StringResult's constructor can set it directly.
        /// </summary>
        protected T _Value;

        public Result() { }

        public Result(T value) { _Value = value; }

        /// <summary>
        /// A failed result keeps Value at default(T).
        /// </summary>
        public Result(Exception exception) : base(exception) { }

        public T Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// This is always the static T, never the runtime type of Value.
        /// </summary>
        public Type ValueType { get { return typeof(T); } }

        public static implicit operator Result<T>(T value) { return new Result<T>(value); }

        public static implicit operator Result<T>(Exception exception) { return new Result<T>(exception); }

        public static implicit operator Result<T>(string error) { return new Result<T>(new Exception(error)); }
    }

    /// <summary>A result that carries a string value.</summary>
    public class StringResult : Result<string>
    {
        public StringResult() { }

        public StringResult(string value) { _Value = value; }

        public StringResult(Exception exception) : base(exception) { }

        /// <summary>
        /// The inherited conversion produces Result&lt;string&gt;, not StringResult, so this one is
        /// what lets SerializerBase.WriteString return an exception directly.
        /// </summary>
        public static implicit operator StringResult(Exception exception) { return new StringResult(exception); }
    }

    public class ExceptionEventArgs : EventArgs
    {
        private readonly Exception _Exception;

        public ExceptionEventArgs(Exception exception) { _Exception = exception; }

        public Exception Exception { get { return _Exception; } }
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);

    public enum BooleanValue
    {
        /// <summary>
        /// Undefined comes first, so default(BooleanValue) is Undefined.
        /// </summary>
        Undefined,
        True,
        False
    }

    /// <summary>Marks a field that the serializers skip.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute { }
}
