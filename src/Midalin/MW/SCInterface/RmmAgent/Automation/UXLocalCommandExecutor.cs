#region Using Directives

using System.Diagnostics;
using System.Text;
using Midalin.MW.OM.MWExpertSystem.Business.Automation;

#endregion

namespace Midalin.MW.SCInterface.RmmAgent.Automation
{
	/// <summary>
	/// Runs a shell script on this machine with /bin/sh, waiting at most TimeOutInMilliseconds.
	/// </summary>
	public class UXLocalCommandExecutor
	{
		#region Fields

		private Process process;

		#endregion

		public UXLocalCommandExecutor()
		{
			TargetIP = "127.0.0.1";
			ExecutionState = AutomationTaskState.Failed;
		}

		#region Properties

		public string FileToExecute { get; set; }

		public int TimeOutInMilliseconds { get; set; }

		/// <summary>
		/// Ok when the script exited with code 0.
		/// </summary>
		public AutomationTaskState ExecutionState { get; private set; }

		/// <summary>
		/// The script's exit code.
		/// </summary>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// The script's standard error, or why it did not finish.
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// The script's standard output.
		/// </summary>
		public string ErrorDetail { get; private set; }

		/// <summary>
		/// The script runs on this machine.
		/// </summary>
		public string TargetIP { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs the script; past the timeout it is killed and the run has failed.
		/// </summary>
		public void Run()
		{
			StringBuilder output = new StringBuilder();
			StringBuilder error = new StringBuilder();

			process = new Process();
			process.StartInfo.FileName = "/bin/sh";
			process.StartInfo.Arguments = "\"" + FileToExecute + "\"";
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (error) error.AppendLine(e.Data); };
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();

			if (!process.WaitForExit(TimeOutInMilliseconds))
			{
				process.Kill();
				ExecutionState = AutomationTaskState.Failed;
				ErrorCode = -1;
				ErrorMessage = "The script did not finish within " + TimeOutInMilliseconds + " ms and was killed";
				lock (output) ErrorDetail = output.ToString();
				return;
			}

			// Waits for the end of both streams, which the timed wait does not.
			process.WaitForExit();
			ErrorCode = process.ExitCode;
			ExecutionState = ErrorCode == 0 ? AutomationTaskState.Ok : AutomationTaskState.Failed;
			lock (error) ErrorMessage = error.ToString();
			lock (output) ErrorDetail = output.ToString();
		}

		public void Cleanup()
		{
			if (process != null)
			{
				process.Dispose();
				process = null;
			}
		}

		#endregion
	}
}
