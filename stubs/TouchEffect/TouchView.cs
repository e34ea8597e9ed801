// Stand-in for TouchView (assembly TouchEffect), which NuGet does not serve here: a view holding one child
// that raises Completed when it is tapped while enabled. The tap comes through an ordinary
// TapGestureRecognizer, so whatever taps it (the phone stand-in) goes through the view's own path.
using Xamarin.Forms;
using TouchEffect.EventArgs;

namespace TouchEffect
{
    public delegate void TouchViewCompletedHandler(TouchView sender, TouchCompletedEventArgs args);

    [ContentProperty(nameof(Content))]
    public class TouchView : ContentView
    {
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchView), null);

        public static readonly BindableProperty PressedOpacityProperty =
            BindableProperty.Create(nameof(PressedOpacity), typeof(double), typeof(TouchView), 1.0);

        public event TouchViewCompletedHandler Completed;

        public TouchView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                if (IsEnabled)
                {
                    Completed?.Invoke(this, new TouchCompletedEventArgs(CommandParameter));
                }
            };
            GestureRecognizers.Add(tap);
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public double PressedOpacity
        {
            get { return (double)GetValue(PressedOpacityProperty); }
            set { SetValue(PressedOpacityProperty, value); }
        }
    }
}

namespace TouchEffect.EventArgs
{
    public class TouchCompletedEventArgs : System.EventArgs
    {
        public TouchCompletedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }
}
