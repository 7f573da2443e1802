/*
 * Exception carrying an integer status code from wrapper calls; ErrorString looks up that code's
 * text through Helper.GetErrorMsg.
 */
using System;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class BridgeboardException : Exception
    {
        public BridgeboardException(int errCode)
        {
            ErrorCode = errCode;
        }

        /// <summary>
        /// ErrorCode stays 0 with this constructor.
        /// </summary>
        public BridgeboardException(string message) : base(message)
        {
        }

        public BridgeboardException(string message, int errCode) : base(message)
        {
            ErrorCode = errCode;
        }

        public int ErrorCode { get; private set; }

        public string ErrorString
        {
            get
            {
                return Helper.GetErrorMsg(ErrorCode);
            }
        }
    }
}
