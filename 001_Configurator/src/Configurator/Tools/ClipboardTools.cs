/*
 * Copies text to the clipboard; exceptions thrown by Clipboard.SetText are caught and shown in a
 * message box rather than passed to the caller.
 */
using System;
using Configurator.ImportExport;
using System.Runtime.InteropServices;
using System.Windows;

namespace Configurator.Tools
{
    public static class ClipboardTools {
        public static void SetText(string text)
        {
            try
            {
                Clipboard.SetText(text);
            }
            catch (COMException e)
            {
                // This one COM error code gets a message naming the window from
                // App.GetClipboardOwnerWindow. Other COM errors show their own message text.
                if (e.ErrorCode == -2147221040)
                {
                    MessageBox.Show("Не могу скопировать в буфер обмена, т.к. он захвачен процессом: " + App.GetClipboardOwnerWindow());
                }
                else
                {
                    MessageBox.Show("Не удалось скопировать в буфер: " + e.Message);
                }
            }
            catch (Exception ef)
            {
                // Non-COM failures, such as a null text argument, are reported the same way.
                MessageBox.Show("Не удалось скопировать в буфер: " + ef.Message);
            }
        }
    }
}
