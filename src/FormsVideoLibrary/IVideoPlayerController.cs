/*
 * Defines playback states and a contract for a player's status and duration.
 */
using System;

namespace FormsVideoLibrary
{
	public enum VideoStatus { NotReady, Playing, Paused };

	public interface IVideoPlayerController
	{
		VideoStatus Status { set; get; }
		TimeSpan Duration { set; get; }
	}
}
