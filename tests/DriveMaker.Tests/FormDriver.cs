using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DriveMaker.Tests
{
    /// <summary>
    /// Drives the forms of the program through their own handlers: private controls and handlers
    /// are reached by reflection, and message boxes and dialogs opened meanwhile are answered by a
    /// timer.
    /// </summary>
    static class FormDriver
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object form, string field)
        {
            return (T)form.GetType().GetField(field, Any).GetValue(form);
        }

        public static void Call(object form, string handler)
        {
            form.GetType().GetMethod(handler, Any).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Runs action on an STA thread. Each message box shown meanwhile is recorded and closed;
        /// each other modal dialog is handed once to onDialog.
        /// </summary>
        public static List<string> Run(Action action, Action<Form> onDialog = null)
        {
            var messages = new List<string>();
            Exception error = null;
            var thread = new Thread(() =>
            {
                var seen = new HashSet<Form>();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (seen.Contains(f) || !f.Visible)
                            continue;
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            seen.Add(f);
                            messages.Add((string)f.GetType().GetField("msgbox_text", Any).GetValue(f));
                            f.Close();
                        }
                        else if (f.Modal)
                        {
                            seen.Add(f);
                            // Posted, so that message boxes the dialog opens meet the next tick.
                            var form = f;
                            f.BeginInvoke(new Action(() =>
                            {
                                if (onDialog != null)
                                    onDialog(form);
                                else
                                    form.Close();
                            }));
                        }
                    }
                };
                timer.Start();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex is TargetInvocationException ? ex.InnerException : ex;
                }
                finally
                {
                    timer.Stop();
                    timer.Dispose();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("UI action failed", error);
            return messages;
        }

        /// <summary>
        /// Points %APPDATA% (Mono: XDG_CONFIG_HOME) at a fresh folder.
        /// </summary>
        public static string FreshAppData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dm-ui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return dir;
        }
    }
}
