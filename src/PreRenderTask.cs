using System;

namespace TE
{
	/// <summary>
	/// Work handed to the render thread: TaskAction runs there before the next frame, and
	/// TaskCompletedAction runs after that frame, when the renderer performs its post-render tasks.
	/// </summary>
	public class PreRenderTask
	{
		public Action TaskAction;
		public Action TaskCompletedAction;
		public string StrForToString;

		public PreRenderTask(Action taskAction, Action taskCompletedAction = null)
		{
			TaskAction = taskAction;
			TaskCompletedAction = taskCompletedAction;
		}

		public override string ToString()
		{
			return StrForToString ?? base.ToString();
		}
	}
}
