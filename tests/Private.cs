using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// Mono's Windows Forms draws through one X11 connection and fontconfig, which fail when forms start on several threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Reaches the forms' private controls, fields and handlers.
    /// </summary>
    static class Private
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, all).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, all).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, all).Invoke(target, args);
        }

        /// <summary>
        /// Runs a click that shows a message box, answers the box and returns its text.
        /// </summary>
        public static string Answer(Action click, DialogResult answer)
        {
            string text = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    text = (string)Field(box, "msgbox_text");
                    box.DialogResult = answer;
                    timer.Stop();
                }
            };
            timer.Start();
            click();
            timer.Stop();
            return text;
        }
    }
}
