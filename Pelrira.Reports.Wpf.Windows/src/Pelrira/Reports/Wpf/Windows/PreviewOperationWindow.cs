/*
 * Shows a message while an async operation runs, starting it on load with a token from the
 * window's source. Cancellation ends as IsCanceled and any other exception is kept in Error.
 * Either way DialogResult closes the window, true only on success, so the window must be shown
 * with ShowDialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using App.Resources;
using Helpers;

namespace Pelrira.Reports.Wpf.Windows
{
	public partial class PreviewOperationWindow : Window
	{
		private readonly Func<CancellationToken, Task> operation;
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		private bool completed;

		public Exception Error { get; private set; }

		public bool IsCanceled { get; private set; }

		public PreviewOperationWindow(string message, Func<CancellationToken, Task> operation)
		{
			CoreHelpers.RequireNotNull(operation, ResourceStrings.Text211());
			InitializeComponent();
			MessageText.Text = message;
			this.operation = operation;
			Loaded += async (sender, e) =>
			{
				try
				{
					await this.operation(cancellation.Token);
				}
				catch (OperationCanceledException)
				{
					IsCanceled = true;
				}
				catch (Exception exception)
				{
					Error = exception;
				}
				finally
				{
					completed = true;
					DialogResult = Error == null && !IsCanceled;
				}
			};
			Closing += (sender, e) =>
			{
				// Closing before the operation ends is refused and becomes a cancel request; the
				// window closes once the operation finishes and DialogResult is set.
				if (completed == false)
				{
					e.Cancel = true;
					Cancel();
				}
			};
			Closed += (sender, e) => cancellation.Dispose();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		private void Cancel()
		{
			MessageText.Text = ResourceStrings.Text212();
			cancellation.Cancel();
		}
	}
}
