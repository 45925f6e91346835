/*
 * Contract for turning a partial icon path into a source URL.
 */
namespace TalleRia.Support {
	public interface IIconSourceUrlProvider {
		string GetIconSourceUrl(string iconPartialPath);
	}
}
