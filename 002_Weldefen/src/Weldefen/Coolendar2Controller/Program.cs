/*
 * Runs one command-line action against a Coolendar2 client through that client's controller
 * service. Main parses the switches into ParsedArguments, then asks Coolendar2Process for a
 * running client. When none runs, Activate and SignIn start Coolendar2.exe and poll its controller
 * service until it answers, while SignOut and GetMetadata stop with exit code 2. Execute makes a
 * single controller call and prints the outcome. Communication and timeout failures during that
 * call become exit code 3.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weldefen.Coolendar2;
using Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller;

namespace Weldefen.Coolendar2Controller
{
    /// <summary>
    /// Command-line controller of a running Coolendar2.exe
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These values are Main's exit codes and must stay in step with the list at the end of
        /// Usage.
        /// </summary>
        private const int ExitSucceeded = 0;
        private const int ExitBadArguments = 1;
        private const int ExitNoClient = 2;
        private const int ExitFailed = 3;

        private const string ClientFileName = "Coolendar2.exe";
        /// <summary>
        /// StartClient keeps probing a started client for this long before it gives up, which ends
        /// in exit code 2.
        /// </summary>
        private static readonly TimeSpan ClientStartTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Printed to standard output whenever ParseArguments returns null.
        /// </summary>
        private const string Usage =
@"Controls the running Coolendar2, and starts it from this program's folder when none runs.

Usage:
  Coolendar2Controller /Activate [/Target:<window>] [client switches]
  Coolendar2Controller /SignIn /Address:<address> /Id:<user id> /Password:<password> [/IsSecure:true|false] [client switches]
  Coolendar2Controller /SignOut [/NoSignInWindow]
  Coolendar2Controller /GetMetadata

  <window>: Default, ScheduleWindow, ScheduleManagementWindow, TaskManagementWindow, CalendarManagementWindow
  client switches, handed to a Coolendar2.exe started here: /NoSplashScreen /NoSignInWindow /NoSessionStartingWindow
  Switch names are case-insensitive.

Exit codes: 0 done, 1 bad or missing arguments, 2 no Coolendar2 runs or it could not be started, 3 the action failed.";

        /// <summary>
        /// Carries out the action of the command line on the first Coolendar2 of this session
        /// </summary>
        /// <param name="args">command-line arguments</param>
        /// <returns>exit code</returns>
        public static int Main(string[] args)
        {
            // Null covers an unknown or malformed switch, a second action, a missing action, or
            // SignIn without address, id or password.
            var arguments = ParseArguments(args);
            if (arguments == null)
            {
                Console.WriteLine(Usage);
                return ExitBadArguments;
            }

            var process = Coolendar2Process.GetFirstProcess();
            if (process == null)
            {
                // Signing out and reading the metadata need a client that already runs.
                if (arguments.ControlAction == ControlAction.SignOut || arguments.ControlAction == ControlAction.GetMetadata)
                {
                    Console.Error.WriteLine("Coolendar2 is not running.");
                    return ExitNoClient;
                }
                // StartClient prints its own reason to standard error, so a null here only needs
                // the exit code.
                process = StartClient(arguments);
                if (process == null)
                {
                    return ExitNoClient;
                }
            }

            // Disposes the process whether it was found or started here, once the action ends or
            // fails.
            using (process)
            {
                try
                {
                    // Execute returns false when the service reports a failed sign-in or sign-out,
                    // and that becomes exit code 3.
                    return Execute(process, arguments) ? ExitSucceeded : ExitFailed;
                }
                catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                {
                    // FaultException derives from CommunicationException, so service faults also
                    // end here. Exceptions of any other type propagate out of Main.
                    Console.Error.WriteLine("Coolendar2 did not carry out the action: " + ex.Message);
                    return ExitFailed;
                }
            }
        }

        /// <summary>
        /// Parses the command line in the switch style of Coolendar2.exe (/Name, case-insensitive); values follow a colon (/Name:value)
        /// </summary>
        /// <param name="args">command-line arguments</param>
        /// <returns><see cref="ParsedArguments"/>, or null when an argument is unknown or malformed, or a needed one is missing</returns>
        public static ParsedArguments ParseArguments(string[] args)
        {
            // Nullable so the first action switch can be told apart from none. Once it is set, a
            // later action name falls to the final else branch and is rejected.
            ControlAction? controlAction = null;
            var controlTarget = ControlTarget.Default;
            bool noSplashScreen = false, noSignInWindow = false, noSessionStartingWindow = false;
            string address = null, id = null, password = null;
            // Stays null unless /IsSecure is given, and SignIn forwards the null as it is.
            bool? isSecure = null;

            // Switches may come in any order. A repeated value switch keeps the last value, so
            // "/Id:a /Id:b" gives id "b".
            foreach (var arg in args)
            {
                string value;
                // Flags must match the whole argument, ignoring case. "/NoSplashScreen:x" fails
                // here and fails TryParseName as an action name, so it rejects the command line.
                if (String.Compare(arg, "/NoSplashScreen", ignoreCase: true) == 0)
                {
                    noSplashScreen = true;
                }
                else if (String.Compare(arg, "/NoSignInWindow", ignoreCase: true) == 0)
                {
                    noSignInWindow = true;
                }
                else if (String.Compare(arg, "/NoSessionStartingWindow", ignoreCase: true) == 0)
                {
                    noSessionStartingWindow = true;
                }
                else if (TryGetValue(arg, "/Address:", out value))
                {
                    // "/Address:" with nothing after it gives an empty, non-null value, which
                    // still counts as present for the SignIn check.
                    address = value;
                }
                else if (TryGetValue(arg, "/Id:", out value))
                {
                    id = value;
                }
                else if (TryGetValue(arg, "/Password:", out value))
                {
                    password = value;
                }
                else if (TryGetValue(arg, "/IsSecure:", out value))
                {
                    // Accepts "true" or "false" in any case. A value such as "yes" rejects the
                    // whole command line.
                    if (!Boolean.TryParse(value, out var secure))
                    {
                        return null;
                    }
                    isSecure = secure;
                }
                else if (TryGetValue(arg, "/Target:", out value))
                {
                    // Takes names only, so "/Target:2" is rejected even though 2 is
                    // ScheduleManagementWindow.
                    if (!TryParseName(value, out controlTarget))
                    {
                        return null;
                    }
                }
                else if (controlAction == null && arg.StartsWith("/") && TryParseName(arg.Substring(1), out ControlAction action))
                {
                    // Value prefixes are tested first, so only a bare name reaches here, e.g.
                    // "/signin" gives SignIn.
                    controlAction = action;
                }
                else
                {
                    // An unknown switch, a second action or a value without its switch.
                    return null;
                }
            }

            // No action switch was given.
            if (controlAction == null)
            {
                return null;
            }
            // Only SignIn needs these values. Other actions accept /Address, /Id and /Password and
            // Execute ignores them.
            if (controlAction == ControlAction.SignIn && (address == null || id == null || password == null))
            {
                return null;
            }
            return new ParsedArguments(controlTarget, controlAction.Value, noSplashScreen, noSignInWindow, noSessionStartingWindow, address, id, password, isSecure);
        }

        private static bool TryGetValue(string arg, string prefix, out string value)
        {
            // The colon is part of the prefix, so "/Idx:a" does not match "/Id:". "/id:alice"
            // yields "alice".
            value = arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? arg.Substring(prefix.Length) : null;
            return value != null;
        }

        /// <summary>
        /// Matches a member name only, unlike Enum.TryParse, which also takes numbers and comma lists
        /// </summary>
        private static bool TryParseName<T>(string text, out T value) where T : struct
        {
            // Compares ignoring case, so "schedulewindow" gives ScheduleWindow. With no match,
            // value is default(T), which is Default for ControlTarget.
            var name = Enum.GetNames(typeof(T)).FirstOrDefault(n => String.Compare(n, text, ignoreCase: true) == 0);
            value = name == null ? default(T) : (T)Enum.Parse(typeof(T), name);
            return name != null;
        }

        /// <summary>
        /// Starts Coolendar2.exe from this program's folder with the client switches, and waits until its controller service answers
        /// </summary>
        /// <returns>the started client, or null when it could not be started or did not answer in time</returns>
        private static Coolendar2Process StartClient(ParsedArguments arguments)
        {
            // Only the switches that were given are passed on. With none, Coolendar2.exe gets an
            // empty argument string.
            var switches = new List<string>();
            if (arguments.NoSplashScreen) switches.Add("/NoSplashScreen");
            if (arguments.NoSignInWindow) switches.Add("/NoSignInWindow");
            if (arguments.NoSessionStartingWindow) switches.Add("/NoSessionStartingWindow");

            // Resolved next to this assembly's file, not from the current directory.
            var fileName = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), ClientFileName);
            Process started;
            try
            {
                // Process.Start throws Win32Exception when the file cannot be run, for instance
                // when it does not exist.
                started = Process.Start(fileName, String.Join(" ", switches));
            }
            catch (Win32Exception ex)
            {
                Console.Error.WriteLine("Coolendar2 is not running, and " + fileName + " could not be started: " + ex.Message);
                return null;
            }

            // The started Process is used only for its Id and HasExited. Disposing it releases the
            // handle but leaves the client running.
            using (started)
            {
                // Probes every 500 ms until 60 seconds have passed or the started process has
                // exited, whichever comes first.
                var deadline = DateTime.UtcNow + ClientStartTimeout;
                while (!started.HasExited && DateTime.UtcNow < deadline)
                {
                    // A channel that failed to open stays faulted, so each attempt takes a new one.
                    var process = Coolendar2Process.GetProcessById(started.Id);
                    try
                    {
                        // The metadata call serves only as a readiness probe and its result is
                        // discarded. The caller receives the same process, still open, and must
                        // dispose it.
                        process.GetMetadata();
                        return process;
                    }
                    catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                    {
                        // Each failed attempt's process is disposed before sleeping, so faulted
                        // channels do not pile up.
                        process.Dispose();
                        Thread.Sleep(500);
                    }
                }
            }
            // Reached when the deadline passes or the started process exits without its service
            // answering.
            Console.Error.WriteLine("Coolendar2 was started, but its controller service did not answer.");
            return null;
        }

        /// <summary>
        /// Calls the client's controller service for the action and prints what came back
        /// </summary>
        /// <returns>true when the action succeeded</returns>
        private static bool Execute(Coolendar2Process process, ParsedArguments arguments)
        {
            // Each case prints one line to standard output. Only SignIn and SignOut can report
            // failure through the return value.
            switch (arguments.ControlAction)
            {
                case ControlAction.SignIn:
                    // Passes the same NoSessionStartingWindow switch that StartClient hands to a
                    // client started here.
                    var signedIn = process.SignIn(arguments.Address, arguments.Id, arguments.Password, arguments.IsSecure, arguments.NoSessionStartingWindow);
                    Console.WriteLine(signedIn ? "Signed in." : "Sign-in failed.");
                    return signedIn;

                case ControlAction.SignOut:
                    var signedOut = process.SignOut(arguments.NoSignInWindow);
                    Console.WriteLine(signedOut ? "Signed out." : "Sign-out failed.");
                    return signedOut;

                case ControlAction.GetMetadata:
                    // A returned call counts as success, and a null User is simply reported as
                    // nobody signed in.
                    var user = process.GetMetadata().User;
                    Console.WriteLine(user == null
                        ? "No user is signed in."
                        : String.Format("Signed in: {0} ({1}), key {2}, at {3}", user.Id, user.Name, user.Key, user.ServiceUri));
                    return true;

                default:
                    // ControlAction.Activate; ControlTarget is numbered as ActivationTarget.
                    process.ActivateAsync((ActivationTarget)arguments.ControlTarget);
                    Console.WriteLine("Activated " + arguments.ControlTarget + ".");
                    return true;
            }
        }
    }
}
