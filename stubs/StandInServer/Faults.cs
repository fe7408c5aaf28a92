// Part of the stand-in server (stubs/StandInServer): the faults its services answer with, their
// reason a message a user can read (ServiceFaultCodes of the client library).
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Weldefen.Coolendar2Api.ServiceContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    static class Faults
    {
        public static FaultException Create(string code, string reason)
        {
            return new FaultException(new FaultReason(reason), new FaultCode(code));
        }

        public static FaultException NotFound(string kind, object key)
        {
            return Create(ServiceFaultCodes.NotFound, string.Format("The {0} {1} does not exist.", kind, key));
        }

        public static FaultException AccessDenied(string action)
        {
            return Create(ServiceFaultCodes.AccessDenied, string.Format("You may not {0}.", action));
        }

        /// <summary>
        /// Refuses a missing argument with InvalidArgument.
        /// </summary>
        public static T Require<T>(T argument, string name) where T : class
        {
            if (argument == null)
                throw Create(ServiceFaultCodes.InvalidArgument, string.Format("The {0} is missing.", name));
            return argument;
        }

        /// <summary>
        /// Normalizes an argument and refuses it with InvalidArgument when it is not valid; a null
        /// argument passes (the caller decides what null means).
        /// </summary>
        public static void Check(DataContractBase argument)
        {
            if (argument == null)
                return;

            try
            {
                argument.Normalize();
                argument.Validate();
            }
            catch (Exception e)
            {
                // The data contracts' Validate throws ArgumentException and plain Exception.
                throw Create(ServiceFaultCodes.InvalidArgument, e.Message);
            }
        }
    }

    /// <summary>
    /// Sends a FaultException as the fault it describes, code and reason. Mono's dispatcher would
    /// otherwise answer every fault as an InternalServiceFault.
    /// </summary>
    class FaultPassingErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return error is FaultException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var faultException = error as FaultException;
            if (faultException == null)
                return;

            var code = new FaultCode(string.IsNullOrEmpty(faultException.Code.Name) ? "Receiver" : faultException.Code.Name, ServiceNamespace);
            fault = Message.CreateMessage(version, MessageFault.CreateFault(code, faultException.Reason), faultException.Action);
        }

        const string ServiceNamespace = "http://weldefen.com/WCF/Coolendar2";
    }
}
