/*
 * Stand-in for Coding4Fun's ToastPrompt (a phone control library no registry serves): the toast's
 * message is written to the console.
 */
using System;

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt
    {
        public double FontSize { get; set; }
        public string Message { get; set; }
        public System.Windows.Controls.Orientation TextOrientation { get; set; }

        public void Show()
        {
            Console.WriteLine("Toast: " + Message);
        }
    }
}
