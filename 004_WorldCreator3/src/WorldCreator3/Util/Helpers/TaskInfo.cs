/*
 * Pairs a running task with the Progress<float> it reports to; both are fixed at construction.
 */
using System;
using System.Threading.Tasks;

namespace WorldCreator3.Util.Helpers
{
	public class TaskInfo
	{
		public Task Task { get; private set; }
		public Progress<float> Progress { get; private set; }

        public TaskInfo(Task task, Progress<float> progress)
        {
            Task = task;
            Progress = progress;
        }
    }
}
