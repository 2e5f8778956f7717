using System;

/// <summary>
/// A manager that loads its data from the server; Main sets each up, loads it once it is ready
/// and waits for its loaded event.
/// </summary>
public interface IServerDataManager
{
	/// <summary>
	/// Fired when a load finishes, with whether it succeeded.
	/// </summary>
	event Action<IServerDataManager, bool> on_loaded_event;

	bool IsReadyToLoad { get; }
	bool IsSetup { get; }

	void setup();
	void load();
	void shutdown();
}
