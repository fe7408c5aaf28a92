/*
 * Exposes the running client to other local processes through a WCF named-pipe service. Controller
 * implements IController by forwarding each call to the static App and App.Engine. Through it a
 * caller can read the signed-in user, sign in or out synchronously or asynchronously, and bring a
 * requested window forward. ControllerServiceHost hosts Controller at an address derived from the
 * current process id, adds a metadata exchange endpoint, and turns on exception details in faults.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Windows;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.CoolendarCommonApi;
using Weldefen.CoolendarCommonApi.DataContracts;
using CommonCollections = Weldefen.CoolendarCommonApi.Collections;

namespace Weldefen.Coolendar2.WcfServices
{
    /// <summary>
    /// Single instancing with Multiple concurrency means one Controller serves every caller and
    /// calls may overlap on different threads; the class holds no fields, so all state lives in
    /// App.
    /// </summary>
    [ServiceBehavior(Namespace = "http://coolendar.example/WCF/Coolendar2Client",
                     InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Controller : Weldefen.Coolendar2.WcfServices.IController
    {
        public Controller()
        {
        }

        public Weldefen.Coolendar2.DataContracts.ControllerMetadata GetMetadata()
        {
            // A null identity yields metadata with a null User rather than a fault.
            Identity identity = App.Engine.GetIdentity();

            if (identity == null)
            {
                return new Weldefen.Coolendar2.DataContracts.ControllerMetadata();
            }

            // The identity's service URI, key, id and name are copied into the contract type sent
            // back to the caller.
            Weldefen.Coolendar2.DataContracts.SignedInUser signedInUser = new Weldefen.Coolendar2.DataContracts.SignedInUser(
                identity.ServiceUri, identity.Key, identity.Id, identity.Name);
            return new Weldefen.Coolendar2.DataContracts.ControllerMetadata(signedInUser);
        }

        public void SignInAsync(string address, string userId, string password, bool? isSecure, bool noSessionStartingWindow)
        {
            // The synchronous SignIn passes the same flags as this method, which differs only in
            // the trailing null argument it adds.
            App.SignInAsync(address, userId, password, isSecure, false, false, noSessionStartingWindow, null);
        }

        public bool SignIn(string address, string userId, string password, bool? isSecure, bool noSessionStartingWindow)
        {
            return App.SignIn(address, userId, password, isSecure, false, false, noSessionStartingWindow);
        }

        public void SignOutAsync(bool noSignInWindow)
        {
            App.SignOutAsync(noSignInWindow, null);
        }

        public bool SignOut(bool noSignInWindow)
        {
            return App.SignOut(noSignInWindow);
        }

        public void ActivateAsync(Weldefen.Coolendar2.DataContracts.ActivationTarget target)
        {
            switch (target)
            {
                // Unrecognised target values land here and are ignored silently, without raising
                // an error.
                default:
                    break;

                case Weldefen.Coolendar2.DataContracts.ActivationTarget.Default:
                    App.OpenProperWindowAsync();
                    break;

                case Weldefen.Coolendar2.DataContracts.ActivationTarget.ScheduleWindow:
                case Weldefen.Coolendar2.DataContracts.ActivationTarget.ScheduleManagementWindow:
                    // Without a signed-in identity, each specific window request falls back to
                    // OpenProperWindowAsync, the same call the Default target makes.
                    if (App.Engine.GetIdentity() != null)
                        App.OpenScheduleWindowAsync();
                    else
                        App.OpenProperWindowAsync();
                    break;

                case Weldefen.Coolendar2.DataContracts.ActivationTarget.TaskManagementWindow:
                    if (App.Engine.GetIdentity() != null)
                        App.OpenTaskManagementWindowAsync();
                    else
                        App.OpenProperWindowAsync();
                    break;

                case Weldefen.Coolendar2.DataContracts.ActivationTarget.CalendarManagementWindow:
                    if (App.Engine.GetIdentity() != null)
                        App.OpenCalendarManagementWindowAsync();
                    else
                        App.OpenProperWindowAsync();
                    break;
            }
        }
    }

    public class ControllerServiceHost : ServiceHost
    {
        public ControllerServiceHost()
            : base(typeof(Weldefen.Coolendar2.WcfServices.Controller), ControllerServiceHost.GetBaseAddress())
        {
            // The empty relative address places the IController endpoint at the base address
            // itself, while the metadata endpoint added below sits at that base plus the segment
            // mex.
            _ = this.AddServiceEndpoint(typeof(IController),
                                          new NetNamedPipeBinding(),
                                          "");

            // Behaviors are added only when absent, because adding a second behavior of the same
            // type to the description's keyed-by-type collection throws.
            ServiceMetadataBehavior smb = this.Description.Behaviors.Find<ServiceMetadataBehavior>();

            if (smb == null)
            {
                this.Description.Behaviors.Add(new ServiceMetadataBehavior());
            }

            ServiceDebugBehavior sdb = this.Description.Behaviors.Find<ServiceDebugBehavior>();

            if (sdb == null)
            {
                // Exception details are forced on whether or not a debug behavior already existed,
                // so faults carry server exception information back to the caller.
                this.Description.Behaviors.Add(
                     new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true });
            }
            else
            {
                sdb.IncludeExceptionDetailInFaults = true;
            }

            _ = this.AddServiceEndpoint(typeof(IMetadataExchange),
                          MetadataExchangeBindings.CreateMexNamedPipeBinding(),
                          "mex");
        }

        /// <summary>
        /// Taking a process id lets a caller compute another client process's controller address;
        /// the parameterless overload uses this process's own id.
        /// </summary>
        public static Uri GetBaseAddress(int processId)
        {
            return Coolendar2Process.GetControllerServiceAddress(processId);
        }

        public static Uri GetBaseAddress()
        {
            return ControllerServiceHost.GetBaseAddress(Process.GetCurrentProcess().Id);
        }
    }
}
