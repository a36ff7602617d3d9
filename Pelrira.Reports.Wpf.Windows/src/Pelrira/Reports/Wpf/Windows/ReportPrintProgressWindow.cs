/*
 * Runs a print action on a dedicated background STA thread while a window shows progress, and
 * turns close attempts into cancellation requests. When the window loads it awaits the print,
 * stores any exception in Error, and sets DialogResult true only when none occurred. Page
 * notifications from the controller are queued to the UI thread to update the status text.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Pelrira.Reports.Wpf.Windows
{
    public partial class ReportPrintProgressWindow : Window
    {
        private readonly CancellablePrintController controller;
        private readonly Action print;
        private int page;
        private bool completed;

        public Exception Error { get; private set; }

        public ReportPrintProgressWindow(CancellablePrintController controller, Action print)
        {
            InitializeComponent();
            this.controller = controller;
            this.print = print;
            // PageStarted may fire on the print thread, so the update is queued through the
            // Dispatcher, and page is only incremented there, on the UI thread.
            controller.PageStarted += (_, __) => Dispatcher.BeginInvoke(new Func<string>(
                () => PageStatus.Text = string.Format("Rendering page {0}", ++page)));
            // Until the print finishes, closing is refused and turned into a cancel request; the
            // window closes once DialogResult is set in the finally block.
            Closing += (_, e) => { if (!completed) { e.Cancel = true; RequestCancel(); } };
            Loaded += async (_, __) =>
            {
                try { await Run(print); }
                catch (Exception error) { Error = error; }
                finally
                {
                    completed = true;
                    DialogResult = Error == null;
                }
            };
        }

        private static Task Run(Action action)
        {
            // RunContinuationsAsynchronously keeps the awaiting UI code from running inline on the
            // print thread when the result is set.
            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    completion.TrySetResult(null);
                }
                catch (Exception error) { completion.TrySetException(error); }
            })
            { IsBackground = true, Name = "Pelrira Print" };
            // Apartment state can only be set before Start; IsBackground stops the thread from
            // keeping the process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return completion.Task;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            RequestCancel();
        }

        private void RequestCancel()
        {
            controller.Cancel();
            PageStatus.Text = "Cancelling…";
        }
    }
}
