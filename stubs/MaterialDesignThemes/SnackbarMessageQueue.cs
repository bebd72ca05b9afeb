// Stand-in for MaterialDesignThemes' SnackbarMessageQueue (package not served here): holds the
// messages that a Snackbar shows one after another; Enqueue may be called from any thread.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessage
    {
        public object Content { get; init; }
        public object ActionContent { get; init; }
        public Action ActionHandler { get; init; }
    }

    public class SnackbarMessageQueue
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Queue<SnackbarMessage> _messages = new Queue<SnackbarMessage>();

        internal event EventHandler MessageAdded;

        public void Enqueue(object content, object actionContent, Action actionHandler)
        {
            _dispatcher.BeginInvoke(() =>
            {
                _messages.Enqueue(new SnackbarMessage { Content = content, ActionContent = actionContent, ActionHandler = actionHandler });
                MessageAdded?.Invoke(this, EventArgs.Empty);
            });
        }

        internal SnackbarMessage TakeNext()
        {
            return _messages.Count > 0 ? _messages.Dequeue() : null;
        }
    }
}
