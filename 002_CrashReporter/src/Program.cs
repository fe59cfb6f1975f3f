/*
 * Runs the application's initialize-then-run sequence and, if either throws, builds a crash
 * report: logs the exception and recent undo action names, tries an emergency project save, then
 * opens the log file through the shell.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;

namespace CrashReporter
{
	internal class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				WorldCreator3.WorldCreator.Initialize();
				WorldCreator3.WorldCreator.Run();
			}
			catch (Exception exception)
			{
				Logger.Log("", exception, LogType.Error);
				int num = 10;
				string text = "";
				foreach (IAction undoAction in ActionManager.Get.UndoActions)
				{
					// Post-decrement lets ten names through; the eleventh pass sees zero and
					// stops.
					if (num-- == 0)
					{
						break;
					}
					text = text + undoAction.Name + "\n";
				}
				Logger.Log("--- Undo actions ---\n" + text, LogType.Error);
				Logger.Log("--- Failsafe saving ---", LogType.Info);
				try
				{
					// Slashes, colons and backslashes in the invariant-culture timestamp are
					// replaced so it can sit in a file name.
					string text2 = DateTime.Now.ToString(CultureInfo.InvariantCulture).Replace('/', '_').Replace(':', '_')
						.Replace("\\", "_");
					// Dropping the "Versions" folder from the path puts the emergency save in the
					// parent of the versions folder.
					string filePath = WorldCreator3.WorldCreator.User.GetVersionFilePath("WorldCreatorSave_" + text2 + ".take").Replace("Versions" + Path.DirectorySeparatorChar, "");
					WorldCreator3.WorldCreator.Properties.Save(filePath, ProjectType.Default, true);
					Logger.Log("Failsaved project at " + filePath + ".", LogType.Info);
				}
				catch (Exception exception2)
				{
					// A failed save is only logged, so the report still opens.
					Logger.Log("Failed to save project properly.", exception2, LogType.Error);
				}
				Logger.Log("--- Report generated on desktop ---", LogType.Info);
				new Process
				{
					StartInfo = new ProcessStartInfo(Logger.FilePath)
					{
						UseShellExecute = true
					}
				}.Start();
				// Returning here skips the termination message, which is logged only after a clean
				// run.
				return;
			}
			Logger.Log("--- WorldCreator3 terminated ---", LogType.Info);
		}
	}
}
