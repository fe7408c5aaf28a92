/*
 * Shows an exception's text in a window on a new STA thread with its own dispatcher, and blocks
 * the caller until that window closes or an hour passes.
 */
using System.Threading;
using System.Windows.Threading;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Windows
{
    public partial class FatalErrorWindow : VersatileWindow
    {
        public FatalErrorWindow()
        {
            InitializeComponent();
        }

        public static void ShowInAnotherThreadAndWaitClose(object exceptionObject)
        {
            ManualResetEvent waitCloseEvent = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                var window = new FatalErrorWindow();
                var vm = new FatalErrorWindowViewModel(window.Dispatcher);
                vm.Error = exceptionObject?.ToString();
                vm.CloseRequested += (_, e) =>
                {
                    window.Close();
                };
                window.DataContext = vm;
                window.Closed += (_, e) =>
                {
                    waitCloseEvent.Set();
                };
                window.Show();
                window.Activate();
                // Runs this thread's message loop so the window stays responsive; without it, the
                // thread would end right after Show.
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // 1000*60*60 ms is one hour; the result is ignored, so a timeout returns just like a
            // close.
            waitCloseEvent.WaitOne(1000 * 60 * 60);
        }
    }
}
