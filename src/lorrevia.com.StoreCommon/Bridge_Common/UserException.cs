/*
 * Exception for errors the application detects itself, such as a missing setting or resource.
 */
using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// アプリケーションが検出したエラーです。
    /// </summary>
    public class UserException : Exception
    {
        public UserException(string inMessage)
            : base(inMessage)
        {
        }
    }
}
