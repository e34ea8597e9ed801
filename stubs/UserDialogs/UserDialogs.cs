// Stand-in for Acr.UserDialogs, which NuGet does not serve here: a toast shows its text as one line on the
// phone stand-in's screen (standard output).
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(3);
        public Color? BackgroundColor { get; private set; }
        public Color? MessageTextColor { get; private set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public IDisposable Toast(ToastConfig config)
        {
            Console.WriteLine("toast: " + config.Message);
            return null;
        }
    }
}
