using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// The client's link to the Coolendar2 server (Core.svc and FileStorage.svc). Every call is
    /// asynchronous: it runs on a pool thread and its callback runs there too, never on the
    /// caller's thread. Changes are announced on <see cref="StateChanged" />.
    /// </summary>
    public partial class ClientEngine
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<ActionState, int> runningActions = new Dictionary<ActionState, int>();
        private readonly Dictionary<ActionState, int> runningBackgroundActions = new Dictionary<ActionState, int>();
        private volatile Session session;
        private volatile bool isConnected;
        private ActionState actionState;
        private ActionState backgroundActionState;
        private bool isStarted;

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<ErrorEventArgs> Error;

        public ActionState ActionState
        {
            get { return actionState; }
        }

        public ActionState BackgroundActionState
        {
            get { return backgroundActionState; }
        }

        public ConnectionInfo ConnectionInfo
        {
            get { return new ConnectionInfo(isConnected); }
        }

        /// <summary>
        /// The signed-in user, or null when signed out.
        /// </summary>
        public Identity GetIdentity()
        {
            var current = session;
            return current == null ? null : current.Identity;
        }

        public CoreMetadata GetCachedMetadata()
        {
            var current = session;
            return current == null ? null : current.Metadata;
        }

        /// <summary>
        /// Starts the engine's timers (sync polling, connection recovery, reminders).
        /// </summary>
        public void StartAsync()
        {
            lock (syncRoot)
            {
                if (isStarted) return;
                isStarted = true;
                syncTimer = new Timer(s => PollChanges(), null, SyncInterval, SyncInterval);
                StartReminders();
            }
        }

        #region SignIn, SignOut

        /// <summary>
        /// Signs in with id and password at the first of the addresses that answers. The result is
        /// the ticket for a later sign-in when isAutoSignIn is true, null otherwise.
        /// </summary>
        public void SignInAsync(IList<string> addresses, string userId, string password, bool isAutoSignIn,
            Action<AsyncEndedEventArgs<string>> callback = null)
        {
            if (userId == null) throw new ArgumentNullException("userId");
            if (password == null) throw new ArgumentNullException("password");

            SignInAsyncRaw(addresses, core => core.SignIn(userId, password, isAutoSignIn), callback);
        }

        /// <summary>
        /// Signs in with a ticket of an earlier sign-in; the result is the next ticket.
        /// </summary>
        public void SignInAsync(IList<string> addresses, string ticket, bool isAutoSignIn,
            Action<AsyncEndedEventArgs<string>> callback = null)
        {
            if (ticket == null) throw new ArgumentNullException("ticket");

            SignInAsyncRaw(addresses, core => core.SignInWithTicket(ticket, isAutoSignIn), callback);
        }

        private void SignInAsyncRaw(IList<string> addresses, Func<ICore, SignInResult> signIn,
            Action<AsyncEndedEventArgs<string>> callback)
        {
            if (addresses == null) throw new ArgumentNullException("addresses");

            RunAsync(ActionState.SigningIn, callback, () =>
            {
                if (session != null) throw new InvalidOperationException(ClientResources.S_AlreadySignedIn);
                if (addresses.Count == 0) throw new ArgumentException(ClientResources.S_NoServiceAddress);

                Exception lastError = null;
                foreach (var address in addresses)
                {
                    var candidate = new Session(new Uri(address));
                    SignInResult result;
                    try
                    {
                        result = candidate.CallCore(signIn);
                    }
                    catch (Exception ex) when (IsConnectionError(ex))
                    {
                        // Not answering here; the next candidate may.
                        lastError = ex;
                        continue;
                    }

                    candidate.Start(result);
                    try
                    {
                        candidate.Metadata = candidate.CallCore(core => core.GetCoreMetadata(candidate.Key));
                        LoadSyncSet(candidate);
                    }
                    catch
                    {
                        EndSessionQuietly(candidate);
                        throw;
                    }

                    lock (syncRoot)
                    {
                        if (session == null)
                        {
                            session = candidate;
                            isConnected = true;
                        }
                    }
                    if (session != candidate)
                    {
                        // Another sign-in finished first.
                        EndSessionQuietly(candidate);
                        throw new InvalidOperationException(ClientResources.S_AlreadySignedIn);
                    }
                    OnStateChanged(new StateChangedEventArgs(StateType.Identity, TagType.SignedIn, new SignedInTag(candidate.Identity)));
                    OnStateChanged(new StateChangedEventArgs(StateType.Connection));
                    return result.Ticket;
                }
                throw new CommunicationException(
                    string.Format(ClientResources.S_CouldNotReachServerAtN, string.Join(", ", addresses)), lastError);
            });
        }

        /// <summary>
        /// Ends the session; succeeds at once when signed out. The session ends here even when the
        /// server can't be reached.
        /// </summary>
        public void SignOutAsync(Action<AsyncEndedEventArgs> callback = null)
        {
            RunAsync(ActionState.SigningOut, callback, () =>
            {
                var current = session;
                if (current == null) return;

                EndSessionQuietly(current);
                EndSession(current);
            });
        }

        private static void EndSessionQuietly(Session target)
        {
            try
            {
                target.CallCore(core => { core.SignOut(target.Key); return true; });
            }
            catch (Exception ex) when (IsConnectionError(ex) || ex is FaultException)
            {
                // The server forgets the session by itself.
            }
        }

        /// <summary>
        /// Forgets the session here and announces the sign-out.
        /// </summary>
        private void EndSession(Session target)
        {
            lock (syncRoot)
            {
                if (session != target) return;
                session = null;
                isConnected = false;
            }
            lock (userCache) userCache.Clear();
            lock (groupCache) groupCache.Clear();
            OnStateChanged(new StateChangedEventArgs(StateType.Identity, TagType.SignedOut, new SignedOutTag(target.Identity)));
            OnStateChanged(new StateChangedEventArgs(StateType.Connection));
        }

        #endregion

        #region Running calls

        private void RunAsync(ActionState action, Action<AsyncEndedEventArgs> callback, Action work)
        {
            RunAsync<bool>(action, callback == null ? (Action<AsyncEndedEventArgs<bool>>)null : e => callback(e.IsSuccess ? AsyncEndedEventArgs.Success : new AsyncEndedEventArgs(e.Error)),
                () => { work(); return true; });
        }

        private void RunAsync<T>(ActionState action, Action<AsyncEndedEventArgs<T>> callback, Func<T> work)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                AsyncEndedEventArgs<T> args;
                BeginAction(action, false);
                try
                {
                    args = new AsyncEndedEventArgs<T>(null, work());
                }
                catch (Exception ex)
                {
                    args = new AsyncEndedEventArgs<T>(ex);
                }
                finally
                {
                    EndAction(action, false);
                }
                if (callback != null) callback(args);
            });
        }

        /// <summary>
        /// Runs a call of the current session on this thread; a lost connection or an ended
        /// session is handled here before the error goes on to the caller.
        /// </summary>
        private T Call<T>(Func<Session, T> call)
        {
            var current = session;
            if (current == null) throw new InvalidOperationException(ClientResources.S_NotSignedIn);
            try
            {
                var result = call(current);
                if (session != current) throw new SessionAbortedException(ClientResources.S_SessionEnded);
                return result;
            }
            catch (FaultException ex) when (ex.Code != null && ex.Code.Name == ServiceFaultCodes.SessionAborted)
            {
                EndSession(current);
                throw new SessionAbortedException(ex.Message);
            }
            catch (Exception ex) when (IsConnectionError(ex))
            {
                OnConnectionLost(current);
                throw new CommunicationException(string.Format(ClientResources.S_ConnectionLostN, ex.Message), ex);
            }
        }

        private T CallCore<T>(Func<ICore, string, T> call)
        {
            return Call(s => s.CallCore(core => call(core, s.Key)));
        }

        private T CallFileStorage<T>(Func<IFileStorage, string, T> call)
        {
            return Call(s => s.CallFileStorage(fileStorage => call(fileStorage, s.Key)));
        }

        private static bool IsConnectionError(Exception ex)
        {
            // A fault is an answer of the server; any other communication failure or a timeout
            // means it was not reached (Mono lets some of them through as web or socket errors).
            return (ex is CommunicationException && !(ex is FaultException)) || ex is TimeoutException
                || ex is WebException || ex is IOException || ex is SocketException;
        }

        private void BeginAction(ActionState action, bool isBackground)
        {
            ChangeAction(action, isBackground, 1);
        }

        private void EndAction(ActionState action, bool isBackground)
        {
            ChangeAction(action, isBackground, -1);
        }

        private void ChangeAction(ActionState action, bool isBackground, int delta)
        {
            bool isChanged;
            lock (syncRoot)
            {
                var counts = isBackground ? runningBackgroundActions : runningActions;
                int count;
                counts.TryGetValue(action, out count);
                counts[action] = count + delta;
                // The highest running state shows: transfers over saving over loading.
                var shown = counts.Where(p => p.Value > 0).Select(p => p.Key).DefaultIfEmpty(ActionState.None).Max();
                if (isBackground)
                {
                    isChanged = backgroundActionState != shown;
                    backgroundActionState = shown;
                }
                else
                {
                    isChanged = actionState != shown;
                    actionState = shown;
                }
            }
            if (isChanged)
            {
                OnStateChanged(new StateChangedEventArgs(isBackground ? StateType.BackgroundActionState : StateType.ActionState));
            }
        }

        private void OnStateChanged(StateChangedEventArgs e)
        {
            var handler = StateChanged;
            if (handler != null) handler(this, e);
        }

        private void OnStateChanged(TagType tagType, object tag)
        {
            OnStateChanged(new StateChangedEventArgs(StateType.Tagged, tagType, tag));
        }

        private void OnError(Exception error)
        {
            var handler = Error;
            if (handler != null) handler(this, new ErrorEventArgs(error));
        }

        #endregion

        /// <summary>
        /// A session: its key, its user, the addresses of both services and the copy of the
        /// user's data. Each call opens its own channel factory, so a failed call leaves nothing
        /// broken behind for the next.
        /// </summary>
        private sealed class Session
        {
            private Uri fileStorageUri;

            public Session(Uri coreUri)
            {
                CoreUri = coreUri;
            }

            public Uri CoreUri { get; private set; }

            public string Key { get; private set; }

            public Identity Identity { get; private set; }

            public CoreMetadata Metadata { get; set; }

            public SyncCache Cache { get; set; }

            public void Start(SignInResult result)
            {
                Key = result.SessionKey;
                Identity = new Identity(result.User, CoreUri);
                fileStorageUri = new Uri(CoreUri.OriginalString.Replace(
                    KnownWcfServiceHost.Core.ConvertToFileName(), KnownWcfServiceHost.FileStorage.ConvertToFileName()));
            }

            public T CallCore<T>(Func<ICore, T> call)
            {
                return CallChannel(CoreUri, call);
            }

            public T CallFileStorage<T>(Func<IFileStorage, T> call)
            {
                return CallChannel(fileStorageUri, call);
            }

            private static T CallChannel<TChannel, T>(Uri address, Func<TChannel, T> call)
            {
                // No kept-alive connections: one the server dropped would fail the next call.
                var binding = new CustomBinding(ServiceBindings.Create(address));
                binding.Elements.Find<HttpTransportBindingElement>().KeepAliveEnabled = false;
                var factory = new ChannelFactory<TChannel>(binding, new EndpointAddress(address));
                try
                {
                    var channel = factory.CreateChannel();
                    var result = call(channel);
                    ((IClientChannel)channel).Close();
                    factory.Close();
                    return result;
                }
                catch
                {
                    factory.Abort();
                    throw;
                }
            }
        }
    }
}
