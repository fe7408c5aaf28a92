/*
 * Drives the controller's argument parser and its Main with console output redirected. The tests
 * check that switches are read whatever their case and order, that a bad command line prints the
 * usage and exits with 1, and that Main exits with 2 when no client is running or none can be
 * started.
 */
using System;
using System.IO;
using Weldefen.Coolendar2Controller;
using Xunit;

namespace Coolendar2Controller.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ParseArguments_ReadsEachActionWithItsArguments()
        {
            // Switch names match without regard to case, as /signin and /ADDRESS show. An empty
            // value after the colon gives an empty string rather than null. The address value
            // keeps its own colon before the port.
            var signIn = Program.ParseArguments(new[] { "/signin", "/ADDRESS:localhost:22900", "/Id:alice", "/Password:", "/IsSecure:false", "/NoSessionStartingWindow", "/NoSplashScreen" });
            Assert.Equal(ControlAction.SignIn, signIn.ControlAction);
            Assert.Equal("localhost:22900", signIn.Address);
            Assert.Equal("alice", signIn.Id);
            Assert.Equal("", signIn.Password);
            Assert.Equal(false, signIn.IsSecure);
            Assert.True(signIn.NoSessionStartingWindow);
            Assert.True(signIn.NoSplashScreen);
            Assert.False(signIn.NoSignInWindow);

            // The target value matches the enum name ignoring case, and the target may come before
            // the action. IsSecure stays null when it isn't given.
            var activate = Program.ParseArguments(new[] { "/Target:taskmanagementwindow", "/Activate" });
            Assert.Equal(ControlAction.Activate, activate.ControlAction);
            Assert.Equal(ControlTarget.TaskManagementWindow, activate.ControlTarget);
            Assert.Null(activate.IsSecure);

            var signOut = Program.ParseArguments(new[] { "/SignOut", "/NoSignInWindow" });
            Assert.Equal(ControlAction.SignOut, signOut.ControlAction);
            Assert.True(signOut.NoSignInWindow);

            var metadata = Program.ParseArguments(new[] { "/GetMetadata" });
            Assert.Equal(ControlAction.GetMetadata, metadata.ControlAction);
            // Without /Target, the target is Default.
            Assert.Equal(ControlTarget.Default, metadata.ControlTarget);
        }

        /// <summary>
        /// Each command line is split on spaces into arguments. No action, an unknown switch, two
        /// actions, a numeric target, a sign-in without a password, and a non-boolean IsSecure all
        /// count as bad.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("/Activate /Unknown")]
        [InlineData("/Activate /SignOut")]
        [InlineData("/Activate /Target:1")]
        [InlineData("/SignIn /Address:localhost /Id:alice")]
        [InlineData("/SignIn /Address:localhost /Id:alice /Password:x /IsSecure:maybe")]
        public void Main_BadOrMissingArgument_PrintsUsageAndExitsWith1(string commandLine)
        {
            var output = new StringWriter();
            var exitCode = RunMain(commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), output, new StringWriter());

            Assert.Equal(1, exitCode);
            Assert.Contains("Usage:", output.ToString());
        }

        [Fact]
        public void Main_NoClientRunsAndNoneCanBeStarted_ExitsWith2()
        {
            // No Coolendar2.exe lies beside the controller in the test's output folder.
            var error = new StringWriter();
            Assert.Equal(2, RunMain(new[] { "/Activate", "/NoSplashScreen" }, new StringWriter(), error));
            Assert.Contains("Coolendar2.exe could not be started", error.ToString());

            // Reading the metadata starts no client.
            error = new StringWriter();
            Assert.Equal(2, RunMain(new[] { "/GetMetadata" }, new StringWriter(), error));
            Assert.Equal("Coolendar2 is not running.", error.ToString().Trim());
        }

        private static int RunMain(string[] args, TextWriter output, TextWriter error)
        {
            // Console.Out and Console.Error are process-wide, so they are swapped in for the run
            // and restored in the finally, even when Main throws.
            var (oldOutput, oldError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(oldOutput);
                Console.SetError(oldError);
            }
        }
    }
}
