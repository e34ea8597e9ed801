/*
 * A Xamarin.Forms view that keeps a video's source, playback status and duration as bindable
 * properties, which only store what is set on them and start as null, NotReady and zero. Play
 * changes none of them: it broadcasts a request with the player itself as sender, so a subscriber
 * receives this player and can set Status.
 */
using System;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
	public class VideoPlayer : View, IVideoPlayerController
	{
		// Sent through MessagingCenter, as Page.AlertSignalName is, so the platform plays the source.
		public const string PlayRequestedSignalName = "FormsVideoLibrary.PlayRequested";

		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null);

		public static readonly BindableProperty StatusProperty =
			BindableProperty.Create(nameof(Status), typeof(VideoStatus), typeof(VideoPlayer), VideoStatus.NotReady);

		public static readonly BindableProperty DurationProperty =
			BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(VideoPlayer), new TimeSpan());

		public VideoSource Source
		{
			set { SetValue(SourceProperty, value); }
			get { return (VideoSource)GetValue(SourceProperty); }
		}

		public VideoStatus Status
		{
			set { SetValue(StatusProperty, value); }
			get { return (VideoStatus)GetValue(StatusProperty); }
		}

		public TimeSpan Duration
		{
			set { SetValue(DurationProperty, value); }
			get { return (TimeSpan)GetValue(DurationProperty); }
		}

		public void Play()
		{
			// With no subscriber for VideoPlayer senders and this signal name, the request is
			// simply dropped.
			MessagingCenter.Send(this, PlayRequestedSignalName);
		}
	}
}
