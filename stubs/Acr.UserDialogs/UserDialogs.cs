// Stand-in for the Acr.UserDialogs package: the dialogs the app calls, shown as Forms alerts/action sheets (the host answers them); the loading shown and the toasts are recorded.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType { Clear }

    public interface IProgressDialog : IDisposable { }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
        public static List<string> Toasts = new List<string>();
        public static string Busy;
    }

    public class UserDialogsImpl : IUserDialogs
    {
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
            return new Shown(null);
        }

        public Task AlertAsync(string message, string title = null, string okText = null) =>
            Application.Current.MainPage.DisplayAlert(title ?? "", message, okText ?? "OK");

        /// <summary>
        /// The cancel token is ignored in this stub; in Acr.UserDialogs, cancelling it closes the
        /// sheet.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            Application.Current.MainPage.DisplayActionSheet(title, cancel, destructive, buttons);

        /// <summary>
        /// Ignores show, onCancel, cancelText and maskType; in Acr.UserDialogs, show false creates
        /// the dialog without showing it.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            UserDialogs.Busy = title;
            return new Shown(() => UserDialogs.Busy = null);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            UserDialogs.Toasts.Add(title);
            return new Shown(null);
        }

        class Shown : IProgressDialog
        {
            readonly Action hide;
            public Shown(Action hide) => this.hide = hide;
            public void Dispose() => hide?.Invoke();
        }
    }
}
