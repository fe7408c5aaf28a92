/*
 * Tests how InvestigationViewModel handles the version file. The file is written beside the view
 * model's assembly, the view model runs on the test thread's dispatcher, and the outcome it raises
 * is checked. Investigate pumps a nested DispatcherFrame until Completed, Error, Canceled or a
 * 30-second timer ends it, then returns the view model and any error it raised. The file's earlier
 * content is read when each test instance is built. In Dispose it is written back, or the file is
 * deleted if it did not exist.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2.Installer.ViewModels;
using Xunit;

namespace Weldefen.Coolendar2Installer.Tests
{
    /// <summary>
    /// The installer's investigation reads ver.txt beside its executable; the file is written
    /// there for each case and restored afterwards.
    /// </summary>
    public class InvestigationTests : IDisposable
    {
        private static readonly string VerFilePath = Path.Combine(Path.GetDirectoryName(typeof(InvestigationViewModel).Assembly.Location), "ver.txt");
        /// <summary>
        /// Null means no file existed, so Dispose deletes the file rather than writing it.
        /// </summary>
        private readonly string shippedVerFileText = File.Exists(VerFilePath) ? File.ReadAllText(VerFilePath) : null;

        public void Dispose()
        {
            WriteVerFile(this.shippedVerFileText);
        }

        private static void WriteVerFile(string text)
        {
            if (text == null)
                File.Delete(VerFilePath);
            else
                File.WriteAllText(VerFilePath, text);
        }

        /// <summary>
        /// Runs the investigation on this thread's dispatcher until it raises its outcome.
        /// </summary>
        private static (InvestigationViewModel ViewModel, Exception Error) Investigate(string verFileText)
        {
            WriteVerFile(verFileText);
            var viewModel = new InvestigationViewModel(Dispatcher.CurrentDispatcher);
            var frame = new DispatcherFrame();
            Exception error = null;
            // Each outcome clears Continue, which makes PushFrame return once the current dispatch
            // finishes.
            viewModel.Completed += delegate { frame.Continue = false; };
            viewModel.Error += (_, e) => { error = e.Exception; frame.Continue = false; };
            viewModel.Canceled += delegate { frame.Continue = false; };

            // A run that never reports ends the wait after half a minute, failing the test.
            var timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            timeout.Tick += delegate { frame.Continue = false; };

            viewModel.StartAsync();
            timeout.Start();
            // PushFrame runs the dispatcher loop on this thread, so the work StartAsync posts to
            // this dispatcher executes here. PushFrame returns only when an outcome or the timer
            // stops the frame.
            Dispatcher.PushFrame(frame);
            timeout.Stop();
            return (viewModel, error);
        }

        [Fact]
        public void ValidVersionFileCompletesWithTheClientVersion()
        {
            // The trailing CRLF must be tolerated when the version is parsed.
            var (viewModel, error) = Investigate("2.0.1\r\n");

            Assert.Null(error);
            Assert.Equal(new Version(2, 0, 1), viewModel.ClientVersion);
            Assert.False(viewModel.IsStarted);
        }

        [Fact]
        public void MissingVersionFileEndsInError()
        {
            var (viewModel, error) = Investigate(null);

            Assert.IsType<InvalidOperationException>(error);
            Assert.Equal(Resources.S_VersionFileDoesNotExist, error.Message);
            Assert.Null(viewModel.ClientVersion);
        }

        [Theory]
        [InlineData("two point zero\r\n")]
        [InlineData("")]
        public void InvalidVersionFileEndsInError(string verFileText)
        {
            var (viewModel, error) = Investigate(verFileText);

            Assert.IsType<InvalidOperationException>(error);
            Assert.Equal(Resources.S_VersionFileIsNotValid, error.Message);
            // For both unparsable text and an empty file, the inner exception must carry the
            // underlying parse failure.
            Assert.NotNull(error.InnerException);
            Assert.Null(viewModel.ClientVersion);
        }
    }
}
