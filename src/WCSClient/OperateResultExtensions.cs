using System;

namespace TORVOBEX.WCSClient
{
    /// <summary>
    /// What the vendor clients' Read takes from a library read.
    /// </summary>
    internal static class OperateResultExtensions
    {
        /// <summary>
        /// The value read; a failed read (timeout, lost connection, refused address) throws with
        /// the library's message, so the vendor Read logs it and returns its -1 failure marker.
        /// </summary>
        public static T SuccessContent<T>(this HslCommunication.OperateResult<T> result)
        {
            return result.IsSuccess ? result.Content : throw new Exception(result.Message);
        }
    }
}
