/*
 * Declares starting a game executable, with a TimeSpan as the result and in GameExited.
 */
namespace SyleLin.Services;

public interface ILaunchGameService
{
	event EventHandler<TimeSpan>? GameExited;
	Task<TimeSpan> RunGameAsync(string exePath, string? arguments = null);
}
