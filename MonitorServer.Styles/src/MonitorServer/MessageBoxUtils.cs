/*
 * Extension methods that show CustomMessageBoxWindow dialogs for questions, errors and messages.
 * Each wrapper catches every exception, so a failing dialog never reaches the caller. Most
 * wrappers funnel into ShowMessage, and ShowQuestion calls the dialog directly to get its result.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using MonitorServer.Styles.Resx;

namespace MonitorServer
{
 

    public static class MessageBoxUtils
    {
       
         


        /// <summary>
        /// Returns the dialog's answer, or false when the window is null or showing the dialog
        /// throws.
        /// </summary>
        public static async Task<bool> ShowQuestion(this Window window, string message,
            string header  )
        {
            try
            {
                if (window == null)
                {
                    return false;
                }

                return
                  await  MonitorServer.Styles.CustomMessageBoxWindow.Show(CustomMessageBoxWindowType.Question, message, header, window);
            }catch
            { 
                return false;
            }
        }


        public static async Task ShowError(this Window window, Exception exception)
        {
            try
            {
                if (window == null)
                {
                    return;
                }

                // The header is the window's own title and the body is only the exception's
                // Message.
                await ShowMessage(window, exception.Message, window.Title , CustomMessageBoxWindowType.Error);
            }
            catch
            {
                //ignored
            }
             
        }


        /// <summary>
        /// Declared async void, so the caller cannot await it and the call returns before the
        /// dialog closes.
        /// </summary>
        public static async void ShowErrorSync(this Window window, Exception exception)
        {
            try
            {
                if (window == null)
                {
                    return;
                }

                await ShowMessage(window, exception.Message, window.Title, CustomMessageBoxWindowType.Error);
            }
            catch
            {
                //ignored
            }

        }

        public static async Task ShowMessage(this Window window, string message, string header,
            CustomMessageBoxWindowType icon = CustomMessageBoxWindowType.Error)
        {
            try
            {
                await MonitorServer.Styles.CustomMessageBoxWindow.Show(icon, message, header, window);
            }
            catch
            {
                //ignored
            }
        }

        public static async Task ShowMessageNoParent(this Control window, string message,
            CustomMessageBoxWindowType icon)
        {
            // Passes a null owner and uses the localized Resources.Message text as the header.
            try { await ShowMessage(null, message, Resources.Message, icon); } catch { }
          
        }
    }
}
