/*
 * Settings UI contract: apply edits, refresh shown values, supply title.
 */
namespace S9PalCommon
{
	public interface ISettingsControl
	{
		void ApplySettings();

		void UpdateControlValues();

		string DisplayTitle { get; }
	}
}
