/*
 * Sends messages and questions either to modal WinForms dialogs or, without a user, only to the
 * log, with a fixed answer for each question. Every message is logged first and shown only when
 * InteractiveMode is true. All dialogs are built by the static ShowDialog from an icon, the text,
 * an optional control and a list of button tuples. The progress window is created on first use and
 * runs on a thread of its own; CancellationRequested reads its Cancel flag, and CloseProgressBar
 * closes the window and waits for that thread to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace SW.Common
{
    /// <summary>
    /// Messages, questions and the progress window of a module. In non-interactive mode nothing is
    /// shown: messages go to the log and questions take the answer that lets the operation go on.
    /// </summary>
    public class UserInteractionProvider
    {
        private static readonly ILog log = LogManager.GetLogger("UserInteraction");
        private ProgressWindow progressDialog;

        public UserInteractionProvider(bool interactiveMode)
        {
            startedInteractive = interactiveMode;
            InteractiveMode = interactiveMode;
        }

        private readonly bool startedInteractive;
        private bool interactiveMode;

        /// <summary>
        /// A provider started without interaction ("interactive=false") stays without it, whatever
        /// an operation later asks for.
        /// </summary>
        public bool InteractiveMode
        {
            // Both flags must be true: started with true and later set to false gives false, and
            // started with false and later set to true also gives false.
            get => interactiveMode && startedInteractive;
            set => interactiveMode = value;
        }

        /// <summary>
        /// Stays false until the progress window exists, and a window made without interaction has
        /// no Cancel button to set it.
        /// </summary>
        public bool CancellationRequested => progressDialog != null && progressDialog.CancellationRequested;

        /// <summary>
        /// When this is null, the warning and error dialogs get no extra button for it.
        /// </summary>
        public Action EcadBringToFrontAction { get; set; }

        // Created on first use, so a provider that reports no progress opens no window.
        public ProgressWindow ProgressDialog => progressDialog ?? (progressDialog = new ProgressWindow(InteractiveMode));

        public void ShowProgress(string step, int index, int count)
        {
            // The first call creates the window with the mode of that moment; later changes of
            // InteractiveMode do not affect it.
            ProgressDialog.SetStep(step, index, count);
        }

        public void CloseProgressBar()
        {
            // Does nothing when no progress was ever shown.
            progressDialog?.Close();
        }

        public void ShowInfo(string message)
        {
            log.Info(message);
            if (InteractiveMode)
            {
                ShowDialog("Information", message, SystemIcons.Information, null, ("OK", DialogResult.OK, null));
            }
        }

        public void ShowWarn(string message)
        {
            log.Warn(message);
            if (InteractiveMode)
            {
                ShowDialog("Warning", message, SystemIcons.Warning, null, ("OK", DialogResult.OK, null), BringToFrontButton());
            }
        }

        public void ShowError(string message, string logFile)
        {
            log.Error(message);
            if (InteractiveMode)
            {
                // DialogResult.None keeps the dialog open, so the log can be opened and the error
                // still acknowledged with OK.
                ShowDialog("Error", message, SystemIcons.Error, null, ("OK", DialogResult.OK, null),
                    ("Open log", DialogResult.None, () => Process.Start(logFile)), BringToFrontButton());
            }
        }

        public bool AskUserYesNo(string message, string yesText = null, string noText = null)
        {
            log.Info(message);
            // Without a user the answer is true, as if Yes were pressed.
            return !InteractiveMode || ShowDialog("Question", message, SystemIcons.Question, null,
                (yesText ?? "Yes", DialogResult.Yes, null), (noText ?? "No", DialogResult.No, null)) == DialogResult.Yes;
        }

        public UserChoice AskUserYesNoCancel(string message, string yesText = null, string noText = null, string cancelText = null)
        {
            log.Info(message);
            if (!InteractiveMode)
            {
                return UserChoice.Yes;
            }
            switch (ShowDialog("Question", message, SystemIcons.Question, null, (yesText ?? "Yes", DialogResult.Yes, null),
                (noText ?? "No", DialogResult.No, null), (cancelText ?? "Cancel", DialogResult.Cancel, null)))
            {
                case DialogResult.Yes:
                    return UserChoice.Yes;
                case DialogResult.No:
                    return UserChoice.No;
                // Cancel and anything else, such as Escape or closing the window, both map to
                // Cancel.
                default:
                    return UserChoice.Cancel;
            }
        }

        /// <summary>
        /// Asks whether to go on after an error; true goes on. The message is a resource key or a
        /// finished text. Without a user the answer is <paramref name="goOnWhenNotInteractive"/>.
        /// </summary>
        public bool AskUserAboutError(string message, string details, bool goOnWhenNotInteractive = true)
        {
            // A null lookup result means the text is not a key, so it is used as it stands.
            message = ResourceHelper.GetResourceString(message) ?? message;
            log.Warn($"{message} {details}");
            if (!InteractiveMode)
            {
                return goOnWhenNotInteractive;
            }
            // A blank line separates the message from the details; Abort or closing the dialog
            // returns false.
            return ShowDialog("Error", message + Environment.NewLine + Environment.NewLine + details, SystemIcons.Error, null,
                ("Continue", DialogResult.Yes, null), ("Abort", DialogResult.Abort, null)) == DialogResult.Yes;
        }

        /// <summary>
        /// Lets the user pick one item; returns its index, or -1 when cancelled. Without a user the
        /// first item is taken.
        /// </summary>
        public int ChooseFromList(string title, IList<string> items)
        {
            if (!InteractiveMode)
            {
                return 0;
            }
            var list = new ListBox { Width = 400, Height = 200 };
            list.Items.AddRange(new List<string>(items).ToArray());
            // The first item is preselected, so pressing OK without a click returns 0.
            list.SelectedIndex = 0;
            return ShowDialog(title, title, SystemIcons.Question, list, ("OK", DialogResult.OK, null),
                ("Cancel", DialogResult.Cancel, null)) == DialogResult.OK ? list.SelectedIndex : -1;
        }

        private (string, DialogResult, Action) BringToFrontButton()
        {
            // The default tuple has a null Text, which ShowDialog skips, so no button is drawn.
            return EcadBringToFrontAction == null ? default : ("Show application", DialogResult.None, EcadBringToFrontAction);
        }

        /// <summary>
        /// A modal message with an icon, an optional extra control under the text and the given
        /// buttons; a button with no result runs its action and leaves the dialog open.
        /// </summary>
        internal static DialogResult ShowDialog(string title, string message, Icon icon, Control extra,
            params (string Text, DialogResult Result, Action Click)[] buttons)
        {
            // With no owner window, TopMost and CenterScreen keep the dialog visible above the
            // application windows.
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false,
                MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, TopMost = true, ShowInTaskbar = true })
            {
                var picture = new PictureBox { Image = icon.ToBitmap(), Location = new Point(12, 12), Size = icon.Size };
                var label = new Label { Text = message, Location = new Point(60, 12) };
                // The text wraps at 460 pixels, and the label grows downward to fit it.
                label.Size = TextRenderer.MeasureText(message, label.Font, new Size(460, 0), TextFormatFlags.WordBreak);
                form.Controls.Add(picture);
                form.Controls.Add(label);
                // 72 is the label's 60-pixel left edge plus a 12-pixel right margin; the dialog is
                // never narrower than 300.
                int width = Math.Max(label.Width + 72, 300);
                // The next row starts 24 pixels below whichever is taller, the text or the icon.
                int y = Math.Max(label.Height, icon.Height) + 24;
                if (extra != null)
                {
                    extra.Location = new Point(12, y);
                    form.Controls.Add(extra);
                    width = Math.Max(width, extra.Width + 24);
                    y += extra.Height + 12;
                }
                int x = width;
                // Buttons are placed right to left from the right edge, so the first tuple ends up
                // leftmost: with two 75-pixel buttons and a width of 300, the last one goes at 213
                // and the first at 126.
                for (int i = buttons.Length - 1; i >= 0; i--)
                {
                    var b = buttons[i];
                    if (b.Text == null)
                    {
                        continue;
                    }
                    var button = new Button { Text = b.Text, DialogResult = b.Result, AutoSize = true };
                    if (b.Click != null)
                    {
                        // b is declared inside the loop, so each handler runs the action of its
                        // own button.
                        button.Click += (s, e) => b.Click();
                    }
                    x -= button.PreferredSize.Width + 12;
                    button.Location = new Point(x, y);
                    form.Controls.Add(button);
                    // Going backwards, the last Cancel, No or Abort button in the list becomes the
                    // one that Escape presses; for Yes/No/Cancel that is Cancel.
                    if (form.CancelButton == null && (b.Result == DialogResult.Cancel || b.Result == DialogResult.No || b.Result == DialogResult.Abort))
                    {
                        form.CancelButton = button;
                    }
                }
                // The 40 pixels below y hold the button row.
                form.ClientSize = new Size(width, y + 40);
                return form.ShowDialog();
            }
        }
    }

    /// <summary>
    /// The progress window: step name, progress bar and Cancel. It runs on its own thread with its
    /// own message loop, so the module's steps keep running on the calling thread.
    /// </summary>
    public class ProgressWindow
    {
        private Form form;
        private Label stepLabel;
        private ProgressBar bar;
        private Thread thread;
        private bool closed;

        public ProgressWindow(bool show)
        {
            // A hidden window starts out closed, so SetStep and Close do nothing, and neither a
            // form nor a thread is made.
            closed = !show;
            if (!show)
            {
                return;
            }
            // The constructor waits on this event so that form is set before SetStep or Close can
            // call BeginInvoke on it.
            var created = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                // Without a control box the user cannot close the window; only Close ends it.
                form = new Form { Text = "SWE - SW PDM Connector", FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false,
                    StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(420, 110) };
                stepLabel = new Label { Location = new Point(12, 12), Size = new Size(396, 20) };
                bar = new ProgressBar { Location = new Point(12, 38), Size = new Size(396, 20) };
                var cancel = new Button { Text = "Cancel", Location = new Point(333, 72) };
                cancel.Click += (s, e) =>
                {
                    // This only sets a flag; the running module has to poll it. Disabling the
                    // button means it can be pressed only once.
                    CancellationRequested = true;
                    cancel.Enabled = false;
                };
                form.Controls.AddRange(new Control[] { stepLabel, bar, cancel });
                // Reading Handle creates the window handle on this thread, which BeginInvoke needs
                // before Application.Run shows the form.
                Hwnd = form.Handle;
                created.Set();
                Application.Run(form);
            });
            // WinForms needs a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive if Close is never called.
            thread.IsBackground = true;
            thread.Start();
            created.WaitOne();
        }

        public IntPtr Hwnd { get; private set; }

        public bool CancellationRequested { get; private set; }

        public void SetStep(string step, int index, int count)
        {
            if (!closed)
            {
                // BeginInvoke returns at once; updates run on the window thread in the order they
                // were queued.
                form.BeginInvoke((Action)(() =>
                {
                    stepLabel.Text = step;
                    // Maximum is set before Value, so a step such as 3 of 5 fits the bar's range.
                    bar.Maximum = count;
                    bar.Value = index;
                }));
            }
        }

        public void Close()
        {
            if (!closed)
            {
                // Setting closed first makes a second Close return at once.
                closed = true;
                // Closing the form on its own thread ends Application.Run, and Join then waits for
                // the thread to finish.
                form.BeginInvoke((Action)form.Close);
                thread.Join();
            }
        }
    }
}
