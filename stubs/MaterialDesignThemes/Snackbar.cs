// Stand-in for MaterialDesignThemes' Snackbar (package not served here): shows the messages of its
// MessageQueue one after another, each for a few seconds or until its action button is clicked,
// which runs the message's handler. Its look is in Themes/Generic.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class Snackbar : Control
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, MessageQueueChanged));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(SnackbarMessage), typeof(Snackbar), new PropertyMetadata(null));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        /// <summary>
        /// In this stub each message stays five seconds. In MaterialDesignThemes the duration
        /// belongs to the SnackbarMessageQueue and is three seconds unless its constructor gets
        /// another.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            _timer.Tick += (s, e) => ShowNext();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        public SnackbarMessage Message
        {
            get => (SnackbarMessage)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_ActionButton") is ButtonBase button)
            {
                button.Click += (s, e) =>
                {
                    Message?.ActionHandler?.Invoke();
                    ShowNext();
                };
            }
        }

        private static void MessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
                oldQueue.MessageAdded -= snackbar.Queue_MessageAdded;
            if (e.NewValue is SnackbarMessageQueue newQueue)
            {
                newQueue.MessageAdded += snackbar.Queue_MessageAdded;
                snackbar.Queue_MessageAdded(newQueue, EventArgs.Empty);
            }
        }

        private void Queue_MessageAdded(object sender, EventArgs e)
        {
            if (!IsActive)
                ShowNext();
        }

        private void ShowNext()
        {
            _timer.Stop();
            Message = MessageQueue?.TakeNext();
            IsActive = Message != null;
            if (IsActive)
                _timer.Start();
        }
    }
}
