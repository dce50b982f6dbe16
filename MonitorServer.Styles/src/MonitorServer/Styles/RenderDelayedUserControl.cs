/*
 * Lets a user control defer attaching data and rendering until the pointer is over it. A subclass
 * stores PendingDataContext and sets IsPendingRender; the pending work runs immediately if the
 * pointer is already over the control, otherwise on the next change of pointer-over, foreground,
 * bounds, visual parent or effective enabled state. The pending context is delivered before
 * OnRenderNeeded, and each is cleared before its hook runs, so each hook runs once per request.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MonitorServer.Styles
{
    public class RenderDelayedUserControl : UserControl
    {
        private bool _isPendingRender;

        protected override void OnPropertyChanged(
            AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            var name = change?.Property?.Name;

            // Any of these property changes runs the pending work without checking the pointer
            // position.
            if (name == nameof(IsPointerOver) ||
                name == nameof(Foreground) ||
                name == nameof(Bounds) ||
                name == VisualParentProperty.Name ||
                name == nameof(IsEffectivelyEnabled))
            {
                TriggerRender();
            }
        }

        private void TriggerRender()
        {
            if (PendingDataContext != null)
            {
                var ctx = PendingDataContext;
                PendingDataContext = null;
                OnPendingContextAttached(ctx);
            }

            if (IsPendingRender)
            {
                IsPendingRender = false;
                OnRenderNeeded();
            }
        }

        public bool IsPendingRender
        {
            get => _isPendingRender;
            // Only setting true checks the pointer; setting PendingDataContext alone waits for a
            // property change or a later render request.
            set
            {
                _isPendingRender = value;
                if (value)
                    CheckStatus();
            }
        }

        /// <summary>
        /// Используйте этот метод вместо IsPointerOver в OnRenderNeeded.
        /// </summary>
        public bool IsActuallyVisible()
        {
            return IsPointerOver;
        }

        private void CheckStatus()
        {
            // Exceptions from the hooks reached through this path are discarded.
            try
            {
                if (IsActuallyVisible())
                    TriggerRender();
            }
            catch
            {
                /*ignored*/
            }
        }

        public object PendingDataContext { get; set; }

        protected virtual void OnPendingContextAttached(object pendingContext)
        {
        }

        protected virtual void OnRenderNeeded()
        {
        }

        protected void ClearPending()
        {
            // Setting false does not trigger the pointer check, so nothing runs here.
            IsPendingRender = false;
            PendingDataContext = null;
        }
    }
}
