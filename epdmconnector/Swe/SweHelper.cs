/*
 * Turns a non-success EwAPI error code into a debug log entry and, unless throwException is false,
 * an IntegrationException; EW_NO_ERROR does nothing.
 */
using System;
using SW.Common.Exceptions;
using SW.Common.Interfaces;
using SW.Common.Logger;
using static EwAPI.EwErrorCode;

namespace epdmconnector.Swe
{
    public class SweHelper
    {
        static ILog log = LogManager.GetLogger("SWEHelper");
        
        public static void CheckSWEError(EwAPI.EwErrorCode errorCode, string context, bool throwException = true)
        {
            if (errorCode != EW_NO_ERROR)
            {
                // The enum member name goes into the message, and a code with no named member
                // gives null here.
                string errorString = Enum.GetName(typeof(EwAPI.EwErrorCode), errorCode);
                string errorStatus = "SWE returned error in context of opertaion'" + context + "'. Error: " + errorString;
                log.Debug(errorStatus);
                if (throwException)
                {
                    throw new IntegrationException(errorStatus);
                }
            }
        }
    }
}
