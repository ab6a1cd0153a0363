/*
 * Captures what a test action shows and traces. While the action runs, a WinForms timer polls the
 * open forms and records the caption and text of each message box before closing it. A temporary
 * trace listener collects everything written to the trace in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Message boxes share one display: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Windows.Forms.CRE.Shared.Tests
{
    /// <summary>What a call showed the user (message boxes) and wrote to the trace output.</summary>
    internal class Shown
    {
        public readonly List<string> Captions = new List<string>();
        public readonly List<string> Texts = new List<string>();
        public string Trace = "";

        /// <summary>Runs the action, reading and closing each message box that it opens.</summary>
        public static Shown While(Action action)
        {
            Shown shown = new Shown();
            // The message text sits in a non-public field of a non-public form type, so it is read
            // by reflection.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            System.Diagnostics.Trace.Listeners.Add(listener);
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                // A WinForms timer ticks on the UI thread's message loop, which a modal message
                // box keeps running. Ticks therefore still arrive while the action is blocked
                // inside a box.
                timer.Tick += delegate
                {
                    // The forms are copied to a list first because closing a form removes it from
                    // OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (text.DeclaringType.IsInstanceOfType(form))
                        {
                            shown.Captions.Add(form.Text);
                            shown.Texts.Add((string)text.GetValue(form));
                            form.Close();
                        }
                    }
                };
                timer.Start();
                try
                {
                    action();
                }
                finally
                {
                    // Removed in finally so that a failing action leaves no listener behind for
                    // later tests.
                    System.Diagnostics.Trace.Listeners.Remove(listener);
                }
            }
            shown.Trace = trace.ToString();
            return shown;
        }
    }
}
