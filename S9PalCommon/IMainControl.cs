/*
 * Contract for a main UI control: it supplies a display title.
 */
namespace S9PalCommon
{
	public interface IMainControl
	{
		string DisplayTitle { get; }
	}
}
