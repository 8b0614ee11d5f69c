using System;

namespace Eltador.Sketchup.SketchupApi.Sketchup
{
	/// <summary>
	/// The application: its version, active model, status bar, timers and application-wide observers.
	/// </summary>
	public interface ISketchup
	{
		IModel ActiveModel { get; }
		string Version { get; }
		long VersionNumber { get; }
		void AddObserver(IAppObserver observer);
		void AddObserver(ICommonObserver observer);
		int AddObserver(IFrameChangeObserver observer);
		void RemoveObserver(int frameChangeObserverId);
		void SetStatusText(string statusText);
		void SetVcbText(string label, string value);
		string FormatLength(double length);
		void RegisterTimer(Action action, TimeSpan interval);
		bool OpenFile(string filename);
		void RefreshToolbars();
	}

	public interface ISketchupFactory
	{
		IInputPoint CreateInputPoint();
		ICamera CreateCamera();
	}

	public interface IAppObserver
	{
		void OnActivateModel(IModel model);
		void OnNewModel(IModel model);
		void OnOpenModel(IModel model);
		void OnQuit();
	}

	/// <summary>
	/// Observer of the scattering plug-in's Common module.
	/// </summary>
	public interface ICommonObserver
	{
		void OnObserverAttached();
		void OnRenderInstancesUpdated(EntityId modelId, string plugin, IComponentDefinition definition);
	}

	public interface IFrameChangeObserver
	{
		void OnFrameChange(IPage toScene, double percentDone);
	}

	/// <summary>
	/// The host's entityID of an entity.
	/// </summary>
	public readonly record struct EntityId(int Value)
	{
		public override string ToString() => Value.ToString();
	}
}
