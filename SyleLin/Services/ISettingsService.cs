/*
 * Declares loading, saving and resetting the AppSettings exposed through Settings.
 */
using SketchyLibrary.Models;

namespace SyleLin.Services;

public interface ISettingsService
{
	AppSettings Settings { get; }
	void Load();
	void Save();
	void Reset();
}
