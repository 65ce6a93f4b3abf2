// Stand-in for Acr.UserDialogs.UserDialogs: no one is there to read a dialog, so each returns at
// once. Every text shown is recorded in Shown; a confirm answers ConfirmAnswer and a prompt answers
// PromptOk with PromptText (or the text it was opened with, when PromptText is null), which a run sets.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        static readonly List<string> shown = new List<string>();

        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>What Confirm and ConfirmAsync answer (true: OK).</summary>
        public static bool ConfirmAnswer { get; set; } = true;

        /// <summary>Whether a prompt is left with OK.</summary>
        public static bool PromptOk { get; set; } = true;

        /// <summary>The text a prompt is left with; null keeps the text it was opened with.</summary>
        public static string PromptText { get; set; }

        /// <summary>The messages of the dialogs and toasts shown so far, oldest first.</summary>
        public static IReadOnlyList<string> Shown
        {
            get { lock (shown) return shown.ToArray(); }
        }

        static void Show(string kind, string title, string message)
        {
            lock (shown)
                shown.Add(message);
            Console.WriteLine($"{kind}: {(string.IsNullOrEmpty(title) ? "" : title + ": ")}{message}");
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Show("Alert", title, message);
            return new Closer();
        }

        public Task<bool> AlertAsync(string message, string title = null, string okText = null)
        {
            Show("Alert", title, message);
            return Task.FromResult(true);
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Show("Confirm", config.Title, config.Message);
            config.OnAction?.Invoke(ConfirmAnswer);
            return new Closer();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            Show("Confirm", title, message);
            return Task.FromResult(ConfirmAnswer);
        }

        public IDisposable Prompt(PromptConfig config)
        {
            Show("Prompt", null, config.Message);
            config.OnAction?.Invoke(new PromptResult(PromptOk, PromptText ?? config.Text));
            return new Closer();
        }

        public IDisposable Toast(ToastConfig config)
        {
            Show("Toast", null, config.Message);
            return new Closer();
        }

        class Closer : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public Action<bool> OnAction { get; set; }
    }

    public class PromptConfig
    {
        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public string Text { get; set; }

        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
    }
}
