// Stand-in for the HslCommunication package (see stubs/HslCommunication): the result of a PLC call.
namespace HslCommunication
{
    /// <summary>Outcome of a PLC call. A new result means failure until marked successful.</summary>
    public class OperateResult
    {
        public OperateResult()
        {
        }

        internal OperateResult(string message)
        {
            Message = message;
        }

        public bool IsSuccess { get; internal set; }

        public string Message { get; internal set; }

        public static OperateResult<T> CreateFailedResult<T>(OperateResult result)
        {
            return new OperateResult<T>(result.Message);
        }

        public static OperateResult<T> CreateSuccessResult<T>(T value)
        {
            return new OperateResult<T> { IsSuccess = true, Content = value };
        }

        internal static OperateResult Success()
        {
            return new OperateResult { IsSuccess = true };
        }
    }

    /// <summary>Outcome of a PLC call that carries a value; Content is default(T) on failure.</summary>
    public class OperateResult<T> : OperateResult
    {
        public OperateResult()
        {
        }

        internal OperateResult(string message) : base(message)
        {
        }

        public T Content { get; set; }
    }
}
