/*
 * Holds the text, button captions, icon and result for one message box, choosing the captions and
 * icon from the box type at construction. The window binds to it, its Yes and No handlers write
 * Success, and Show reads Success after the dialog closes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MonitorServer.Styles.Resx;

namespace MonitorServer.Styles
{
    internal class CustomMessageBoxWindowViewModel : INotifyPropertyChanged
    {
        public CustomMessageBoxWindowViewModel(CustomMessageBoxWindowType type, string message, string title)
        {
            Title = title;
            // The message is wrapped to lines of about 50 characters; an empty title falls back to
            // the localized default.
            Message = StringLimiter.LimitTextTo(message, 50);
            if (string.IsNullOrEmpty(Title))
                Title = Resources.Message;
            Type = type;
            switch (type)
            {
                // Info shows only an OK button with an empty image path; Question shows Yes and No
                // with the question icon; Error shows OK with the error icon. No is assigned only
                // for Question.
                case CustomMessageBoxWindowType.Info:
                    NoVisible = false;
                    Yes = Resources.Ok;
                    Image = "";
                    break;
                case CustomMessageBoxWindowType.Question:
                    NoVisible = true;
                    Yes = Resources.Yes;
                    No = Resources.No;
                    Image = "avares://MonitorServer.Styles/Assets/question.png";
                    break;
                case CustomMessageBoxWindowType.Error:
                    Yes = Resources.Ok;
                    NoVisible = false;
                    Image = "avares://MonitorServer.Styles/Assets/error.png";
                    break;
            }
        }

        public CustomMessageBoxWindowType Type { get; }

        public bool IsError => Type == CustomMessageBoxWindowType.Error;

        public bool IsInfo => Type == CustomMessageBoxWindowType.Info;

        public bool IsQuestion => Type == CustomMessageBoxWindowType.Question;

        public string Image { get; }

        public bool NoVisible { get; }

        public string Yes { get; }

        public string No { get; }

        /// <summary>
        /// The only settable property, written by the window's Yes and No handlers.
        /// </summary>
        public bool Success { get; set; }

        public string Message { get; }
        public string Title { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
