/*
 * Distinguishes file from directory symbolic links, with explicit values zero and one.
 */
namespace PluginUtilities.Objects
{
	public enum SymbolicLink
	{
		File = 0,
		Directory = 1
	}
}
