/*
 * Holds a text to replace, its replacement and a numeric OrderKey.
 */
namespace Typer;

internal class ReplacementData
{
	public long OrderKey;
	public string ToReplace { get; set; }

	public string ReplaceWith { get; set; }
}
