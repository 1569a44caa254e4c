/*
 * Lifecycle states of a Worker; Pausing and Stopping are requests that OnStart acts on.
 */
namespace S9PalCommon
{
	public enum WorkerStatus
	{
		Active,
		Finished,
		Paused,
		Pausing,
		Stopped,
		Stopping
	}
}
