/*
 * Declares a platform service that asynchronously returns a string for a picked video.
 */
using System.Threading.Tasks;

namespace FormsVideoLibrary
{
	public interface IVideoPicker
	{
		Task<string> GetVideoFileAsync();
	}
}
