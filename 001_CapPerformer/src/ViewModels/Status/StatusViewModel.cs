/*
 * Shows one status message at a time with colours that match its level, and can clear it after a
 * delay. The constructor subscribes one handler to five message types. Each message sets the text
 * and the level, and the level's setter copies its background and text colours into the bindable
 * colour properties. A message that carries a Time starts a timer that later resets the bar to an
 * empty message at normal level.
 */
using CapPerformer.Messages;
using CapPerformer.Other;
using CapPerformer.ViewModels.Common;
using System;
using System.Timers;

namespace CapPerformer.ViewModels.Status
{
    public class StatusViewModel : BaseViewModel
    {
        #region Private Fields

        private string _backgroundColor;
        private string _message;
        private StatusLevel _statusLevel;
        private Timer _statusTimer;
        private string _textColor;

        #endregion Private Fields

        #region Public Constructors

        public StatusViewModel()
        {
            MessengerInstance.Register<ErrorMessage>(this, ShowNewMessage);
            MessengerInstance.Register<InfoMessage>(this, ShowNewMessage);
            MessengerInstance.Register<NormalMessage>(this, ShowNewMessage);
            MessengerInstance.Register<OkMessage>(this, ShowNewMessage);
            MessengerInstance.Register<WarningMessage>(this, ShowNewMessage);
        }

        #endregion Public Constructors

        #region Private Properties

        private StatusLevel StatusLevel
        {
            // The level is created lazily as normal, so the colours have a value before the first
            // message arrives.
            get => _statusLevel ?? (_statusLevel = new StatusLevelNormal());
            set
            {
                Set(ref _statusLevel, value);

                // StatusLevel is private, so copying its colours into these public properties is
                // how a level change reaches the view.
                BackgroundColor = value.BackgroundColor;
                TextColor = value.TextColor;
            }
        }

        #endregion Private Properties

        #region Public Properties

        public string BackgroundColor
        {
            // Until a message sets a colour, the colour falls back to the current level, which by
            // default is normal.
            get => _backgroundColor ?? (_backgroundColor = StatusLevel.BackgroundColor);
            set => Set(ref _backgroundColor, value);
        }

        public string Message
        {
            get => _message ?? (_message = string.Empty);
            set => Set(ref _message, value);
        }

        public string TextColor
        {
            get => _textColor ?? (_textColor = StatusLevel.TextColor);
            set => Set(ref _textColor, value);
        }

        #endregion Public Properties

        #region Private Methods

        private void ShowNewMessage(StatusMessage message)
        {
            // Stopping the old timer keeps an earlier message's timeout from clearing the newer
            // message.
            _statusTimer?.Stop();

            Message = message.Message;
            StatusLevel = message.StatusLevel;

            // Messages without a Time stay until the next message replaces them. A Time of 3000
            // becomes a 3000 ms timer interval, so the clear happens after about three seconds.
            if (message.Time.HasValue)
            {
                _statusTimer = new Timer(Convert.ToDouble(message.Time));
                _statusTimer.Elapsed += (s, e) =>
                {
                    // Stopped on first tick so the clear runs once rather than repeating; a timer
                    // that a newer message has replaced clears nothing.
                    ((Timer) s).Stop();
                    // The Elapsed handler runs on a worker thread and may already be running when
                    // a new message swaps the timer, so this identity check is still needed after
                    // the Stop above.
                    if (s != _statusTimer) return;
                    Message = string.Empty;
                    StatusLevel = new StatusLevelNormal();
                };
                _statusTimer.Start();
            }
        }

        #endregion Private Methods
    }
}
