/*
 * Corrects where a window first appears on non-Windows platforms. After the window opens, OnOpened
 * computes the position for CenterScreen or CenterOwner from pixel sizes, moves the window there
 * and activates it. On Windows the position is left unchanged.
 */
using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;

namespace MonitorServer


{
    public class WindowFix : Window
    {
        private void SetWindowStartupLocationWorkaround()
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return;
                }
                SetPosition();
                this.Activate();
            }
            catch
            {
                //ignored
            }
        }

        private void SetPosition()
        {
            // The owner's scaling, when there is an owner, converts both this window's size and
            // the owner's size to pixels.
            var scaling = this.DesktopScaling;
            var owner = this.Owner as Window;
            if (owner != null)
            {
                scaling = owner.DesktopScaling;
            }

            // For example, a 400x300 client size at scaling 1.5 becomes 600x450 pixels.
            var rect = new PixelRect(PixelPoint.Origin, PixelSize.FromSize(this.ClientSize, scaling));

            if (WindowStartupLocation == WindowStartupLocation.CenterScreen)
            {
                // Chooses the screen under the owner's position, or under this window's position
                // when there is no owner. With the example size on a 1920x1040 working area at the
                // origin, the window lands at (660, 295).
                var current = this.Screens.ScreenFromPoint(owner?.Position ?? this.Position);
                if (current != null)
                {
                    var area = current.WorkingArea.CenterRect(rect);

                    this.Position = area.Position;
                }
            }
            else if (owner != null && WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                // Centers on the owner's client area, measured from the owner's position.
                var ownerRect = new PixelRect(owner.Position, PixelSize.FromSize(owner.ClientSize, scaling));
                var area = ownerRect.CenterRect(rect);

                this.Position = area.Position;
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            // Fix for https://github.com/AvaloniaUI/Avalonia/issues/3519
            base.OnOpened(e);

            // Must run after base.OnOpened, once the window has a screen, a client size and an
            // owner to measure.
            SetWindowStartupLocationWorkaround();
        }
    }
}
