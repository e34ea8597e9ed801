/*
 * An empty abstract video source, and one subtype that stores a File string.
 */
namespace FormsVideoLibrary
{
	public abstract class VideoSource
	{
	}

	public class FileVideoSource : VideoSource
	{
		public string File { set; get; }
	}
}
