using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlbeTec.Tests
{
    /// <summary>
    /// Answers the modal windows a test makes the program open: a UI timer ticks inside the modal
    /// loop, hands each new window to the test's answer function, and records it.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly Func<Form, bool> answer;
        public readonly List<Form> Answered = new List<Form>();

        public DialogAnswerer(Func<Form, bool> answer)
        {
            this.answer = answer;
            timer.Tick += OnTick;
            timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (form.Modal && !Answered.Contains(form) && answer(form))
                    Answered.Add(form);
            }
        }

        /// <summary>
        /// Clicks the window's button with the given text.
        /// </summary>
        public static bool Click(Form form, string text)
        {
            if (!form.Visible)
                return false;
            foreach (Control c in All(form))
            {
                if (c is Button && c.Visible && c.Text.Replace("&", "") == text)
                {
                    ((Button)c).PerformClick();
                    return true;
                }
            }
            return false;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
