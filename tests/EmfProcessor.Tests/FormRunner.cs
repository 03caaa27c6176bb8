using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

// Forms are drawn by one libgdiplus, which does not take two threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EmfProcessor.Tests
{
    /// <summary>Runs Form1 as the program does and works its menu and Open dialog.</summary>
    static class FormRunner
    {
        /// <summary>Runs the body once the form is shown, on an STA thread inside Application.Run.</summary>
        public static void Run(Action<Form1> body)
        {
            Exception error = null;
            OnStaThread(() =>
            {
                Application.ThreadException += (s, e) => error = error ?? e.Exception;
                var form = new Form1();
                form.Shown += delegate
                {
                    try { body(form); }
                    catch (Exception e) { error = error ?? e; }
                    finally { if (!form.IsDisposed) form.Close(); }
                };
                Application.Run(form);
            });
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs the body on a thread of its own, as Main runs, and passes on what it throws.</summary>
        public static void OnStaThread(ThreadStart body)
        {
            Exception error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The form did not close.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Clicks File > Open and answers the dialog with the path, or Cancel for null.</summary>
        public static void Open(Form1 form, string path)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (dialog == null)
                        return;
                    timer.Stop();
                    var controls = All(dialog).ToList();
                    if (path != null)
                    {
                        Label label = controls.OfType<Label>().First(l => l.Text == "File name:");
                        controls.First(c => c.GetType() == typeof(ComboBox) && c.Parent == label.Parent && Math.Abs(c.Top - label.Top) < 10).Text = path;
                    }
                    controls.OfType<Button>().First(b => b.Text == (path == null ? "Cancel" : "Open")).PerformClick();
                };
                timer.Start();
                Field<ToolStripMenuItem>(form, "openToolStripMenuItem").PerformClick();
            }
        }

        /// <summary>Opens the path through File > Open (Cancel for null) and returns the Data tab's text.</summary>
        public static string OpenAndRead(string path)
        {
            string text = null;
            Run(form => { Open(form, path); text = Field<TextBox>(form, "textBoxEmfDetals1").Text; });
            return text;
        }

        public static T Field<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }
    }
}
