/*
 * Tracks and switches keyboard input languages for a WPF application. Reads of the available
 * languages and writes of the current one both run through the application's UI dispatcher. The
 * constructor starts a half-second timer that drives TimerCallback. CurrentInputLanguage returns
 * the cached _cultureInfo field rather than querying the manager. Switching sets the language on
 * the dispatcher first, then sends the change through KeyboardTool, and logs an error when that
 * notification fails.
 */
using CoreLib.Tools;

using Gizmo.UI;

using Microsoft.Extensions.Logging;

using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Gizmo.Client.UI
{
    public sealed partial class InputLanguagesService : IInputLanguageService
    {
        private readonly ILogger<InputLanguagesService> _logger;
        private readonly Timer _timer;
        private CultureInfo? _cultureInfo;
        private readonly IServiceProvider _serviceProvider;
        private nint _currentKeyboardLayout = nint.Zero;
        private readonly object _lock = new object();
        private readonly StringBuilder _focusedWindowClassName = new StringBuilder(256);

        public InputLanguagesService(ILogger<InputLanguagesService> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            // Due time 0 makes the first tick run at once, then it repeats every 500 ms.
            _timer.Change(0, 500);
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Invoke blocks the caller until the UI thread evaluates the query, and yields null when
        /// no Application is running despite the non-nullable type.
        /// </summary>
        public IEnumerable<CultureInfo> AvailableInputLanguages
            => Application.Current?.Dispatcher?.Invoke(
                    new Func<IEnumerable<CultureInfo>?>(
                        () => InputLanguageManager.Current?.AvailableInputLanguages?.OfType<CultureInfo>()
                        )
                );

        public CultureInfo? CurrentInputLanguage => _cultureInfo;

        public event EventHandler<EventArgs> LangauageChange;

        /// <summary>
        /// Matches the two-letter code case-sensitively and returns null when no language matches or no
        /// application is running.
        /// </summary>
        public CultureInfo? GetLanguage(string twoLetterISOLanguageName)
            => AvailableInputLanguages?.Where(l => l.TwoLetterISOLanguageName == twoLetterISOLanguageName).FirstOrDefault();

        public async Task SetCurrentInputLanguageAsync(CultureInfo? currentInputLanguage)
        {
            // With no Application or dispatcher this awaits an already completed task, so the
            // keyboard notification below still runs.
            await (Application.Current?.Dispatcher?.InvokeAsync(() => InputLanguageManager.Current.CurrentInputLanguage = currentInputLanguage)?.Task ?? Task.CompletedTask);
            if (!KeyboardTool.NotifyLanguageChange(currentInputLanguage))
            {
                _logger.LogError("WM_INPUTLANGCHANGEREQUEST failed.");
            }
        }

    }
}
