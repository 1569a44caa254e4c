/*
 * Describes a plugin: descriptive strings, plus the UI controls, settings objects, syncers and
 * workers it contributes, with Initialize and Dispose hooks.
 */
using System.Collections.Generic;

namespace S9PalCommon
{
    public interface IPlugin
    {
        string Name { get; }
        string Description { get; }
        string Author { get; }
        string Version { get; }
        List<IMainControl> MainControls { get; }
        List<ISettingsControl> SettingsControls { get; }
        List<Settings> Settings { get; }
        List<Syncer> Syncers { get; }
        List<Worker> Workers { get; }

        void Initialize();
        void Dispose();
    }
}
