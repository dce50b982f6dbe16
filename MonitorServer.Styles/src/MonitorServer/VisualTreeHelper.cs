/*
 * Extension helpers for windows and control trees. The helpers size a window relative to the
 * primary screen's working area, walk up the Parent chain, and search downward for controls of a
 * type. The downward search follows only Panel children, Decorator child, ContentControl content
 * and ItemsControl items that are Controls. TryDisposeAllContent builds on that search. Most
 * helpers swallow exceptions and return nothing or null.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Platform;

namespace MonitorServer
{
    public static class VisualTreeHelper
    {

        public static void SetScaleToPrimary(this Window window, double scale)
        {
            try
            {
                var screen = window.GetPrimaryScreen();
                if (screen == null)
                {
                    return;
                }

                // For example, scale 0.8 on a 1920x1040 working area gives a 1536x832 window.
                window.Width = screen.WorkingArea.Width * (scale);
                window.Height = screen.WorkingArea.Height * (scale);
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// Same as the single-factor overload, with separate factors; 0.5 and 0.9 on 1920x1040 give
        /// 960x936.
        /// </summary>
        public static void SetScaleToPrimary(this Window window, double scaleWidth, double scaleHeight)
        {
            try
            {
                var screen = window.GetPrimaryScreen();
                if (screen == null)
                {
                    return;
                }

                window.Width = screen.WorkingArea.Width * (scaleWidth);
                window.Height = screen.WorkingArea.Height * (scaleHeight);
            }
            catch
            {
                //ignored
            }
        }

        public static Screen GetPrimaryScreen(this Window window)
        {
            try
            {
               // Prefers the screen marked primary and otherwise takes the first screen listed. A
               // null window, no screens or an exception all give null.
               return window?.Screens?.Primary ?? window?.Screens?.All?.FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Walks up the visual tree to find object of type T, starting from initial object.
        /// </summary>
        /// <typeparam name="T">Type to look for.</typeparam>
        /// <param name="control"></param>
        /// <returns>Object of type T or null.</returns>
        public static T FindVisualParent<T>(this Control control)
        {

            // The starting control itself is never tested; the walk begins at its Parent.
            Control parent = control?.Parent as Control;

            if (parent is T correctlyTyped)
                return correctlyTyped;

        
            // Recurses up one level at a time. A parent that is not a Control becomes null at the
            // next step, which ends the walk with default.
            if (control?.Parent != null)
                return FindVisualParent<T>(control.Parent as Control);

            return default;
        }


        public static  void TryDisposeAllContent(this Control control)
        {
            try
            {
                // The search is lazy, so each disposal happens during traversal. One Dispose that
                // throws stops the rest, and the control itself is disposed too if it is
                // IDisposable.
                var elements= control.FindVisualChildren<System.IDisposable>(true);
                foreach (var element in elements)
                {
                    element.Dispose();
                }
            }
            catch
            {
                //ignored
            }
        }


        /// <summary>
        /// Finds the children of a given type on the visual tree.
        /// </summary>
        /// <typeparam name="T">The Type of the children.</typeparam>
        /// <param name="control">The control to start from.</param>
        /// <param name="searchDeep">如果是真的，会一直找到所有的子类，如果是假的，找到当前结果就不搜索内部了</param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(this Control control , bool searchDeep)
        {
            bool searchDeeper = true;
            // The start control is included in the results when it matches.
            if (control is T correctlyTyped)
            {
                if (!searchDeep)
                {
                    // When searchDeep is false, a match ends the descent at that branch, so
                    // matches nested inside it are not returned.
                    searchDeeper = false;
                }

                yield return correctlyTyped;
    }

            if (searchDeeper)
            {
                if (control is Panel panel)
                {
                    foreach (var cChild in panel.Children.SelectMany(i => FindVisualChildren<T>(i , searchDeep)))
                        yield return cChild;
                }
                else if (control is Decorator decorator)
                {
                    var decorated = decorator.Child;
                    if (decorated != null)
                    {
                        foreach (var cChild in FindVisualChildren<T>(decorated, searchDeep))
                            yield return cChild;
    }

                    // A Decorator's only child has been searched, so no other container check
                    // applies.
                    yield break;
}

                if (control is ContentControl contentControl)
                {
                    // Content that is not a Control, such as a string or a view model, is not
                    // searched.
                    if (contentControl.Content is Control child)
                    {
                        foreach (var cChild in FindVisualChildren<T>(child, searchDeep))
                            yield return cChild;
                    }

                    yield break;
                }

                if (control is ItemsControl itemsControl)
                {
                    // Only items that are themselves Controls are visited.
                    if (itemsControl.Items is System.Collections.IEnumerable items)
                    {
                        foreach (var cControl in items.OfType<Control>())
                        {
                            if (cControl != null)
                            {
                                foreach (var cChild in FindVisualChildren<T>(cControl, searchDeep))
                                    yield return cChild;
                            }
                        }
                    }

                    yield break;
                }
            }
        }

    }
}
