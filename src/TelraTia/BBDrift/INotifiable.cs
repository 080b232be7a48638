/*
 * Contract exposing a title, icon layer names, an atlas name and an index.
 */
namespace TelraTia.BBDrift
{
	public interface INotifiable
	{
		string Title { get; }
		string[] IconLayers { get; }
		string AtlasName { get; }
		int Index { get; }
	}
}
