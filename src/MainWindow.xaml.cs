/*
 * Runs a startup sequence that checks prerequisites in a fixed order, installs whichever are
 * missing, then launches the client and shuts the application down. The constructor starts the
 * sequence on a background thread, and every status update is marshalled back to the UI thread
 * through the dispatcher. A failed check or a finished cuDNN install stops the sequence early and
 * halts the progress bar. Any exception escaping the sequence ends in an error dialog. A separate
 * support form sends one contact request, and its send button is enabled only while both fields
 * have text and nothing has been sent yet.
 */
using DotaTimer.Constants;
using DotaTimer.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DotaTimer;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Services are injected through the constructor and used only by FulfilRequirements, which
    /// runs on a background thread.
    /// </summary>
    private readonly RequirementsVerifier _requirementsVerifier;
    private readonly ClientInstaller _clientInstaller;
    private readonly RequirementsInstaller _requirementsInstaller;
    private readonly ClientLauncher _clientLauncher;
    /// <summary>
    /// Set on the first send and never cleared, so SupportKeyUp keeps the button disabled for the
    /// rest of the session whether or not the request succeeded.
    /// </summary>
    private bool _supportRequestSent = false;

    public MainWindow(RequirementsVerifier requirementsVerifier, ClientInstaller clientInstaller, RequirementsInstaller requirementsInstaller, ClientLauncher clientLauncher)
    {
        _requirementsVerifier = requirementsVerifier;
        _clientInstaller = clientInstaller;
        _requirementsInstaller = requirementsInstaller;
        _clientLauncher = clientLauncher;
        // InitializeComponent creates the named XAML controls, so it must run before
        // controlLoading is touched on the next line.
        InitializeComponent();
        controlLoading.Visibility = Visibility.Visible;
        // Runs the sequence off the UI thread so the window keeps repainting during long downloads
        // and installs. For the same reason, every control access inside it goes through
        // Dispatcher.Invoke.
        Task.Run(async () =>
        {
            try
            {
                await FulfilRequirements();
            }
            catch (Exception ex)
            {
                var exceptionType = ex.GetType().ToString();
                // Prefixes the full type name, for example "System.IO.IOException Disk full".
                var message = $"{exceptionType} {ex.Message}";
                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(message, "Возникла ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    controlLoading.SetText("Возникла ошибка. Обратитесь в поддержку");
                });
            }
        });
    }

    /// <summary>
    /// Each step shows a status, runs a check, and installs only when the check fails. Launcher and
    /// video adapter failures cannot be fixed here, so they end the sequence.
    /// </summary>
    private async Task FulfilRequirements()
    {
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверяем ланучер");
        });
        if (!_requirementsVerifier.IsLauncherUpToDate())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Лаунчер устарел. Скачайте с game-helper.example");
                controlLoading.StopProgressBar();
            });
            return;
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка видеокарты");
        });
        if (!_requirementsVerifier.VideoAdapterMatches())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Видеокарта не поддерживается. Запуск невозможен");
                controlLoading.StopProgressBar();
            });
            return;
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка Python");
        });
        // The progress handler is attached before DownloadPython so the percentages reach the
        // status line. Installation starts only after the download call returns.
        if (!_requirementsVerifier.PythonInstalled())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Загрузка Python");
            });
            _requirementsInstaller.PythonDownloadProgressChanged += (percent) =>
            {
                Dispatcher.Invoke(() =>
                {
                    // The cast truncates, so 42.9 percent is shown as 42%.
                    controlLoading.SetText($"Загрузка Python: {(int)percent.Value}%");
                });
            };
            _requirementsInstaller.DownloadPython();
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Установка Python");
            });
            _requirementsInstaller.InstallPython();
        }

        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка CUDA");
        });
        if (!_requirementsVerifier.CudaInstalled())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Загрузка CUDA");
            });
            _requirementsInstaller.CudaDownloadProgressChanged += (percent) =>
            {
                Dispatcher.Invoke(() =>
                {
                    controlLoading.SetText($"Загрузка CUDA: {(int)percent.Value}%");
                });
            };
            _requirementsInstaller.DownloadCuda();
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Установка CUDA");
            });
            _requirementsInstaller.InstallCuda();
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка CudNN");
        });
        // After copying cuDNN the sequence returns and asks for a restart. Torch, client and
        // server are therefore handled only on a later start, once this check passes.
        if (!_requirementsVerifier.CudnnInstalled())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Загрузка CudNN");
            });
            _requirementsInstaller.CudnnDownloadProgressChanged += (percent) =>
            {
                Dispatcher.Invoke(() =>
                {
                    controlLoading.SetText($"Загрузка CudNN: {(int)percent.Value}%");
                });
            };
            _requirementsInstaller.DownloadCudNN();
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Распакоука CudNN");
            });
            _requirementsInstaller.ExtractCudNN();
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Установка CudNN");
            });
            _requirementsInstaller.CopyCudNN();
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Перезагрузите компьютер");
                controlLoading.StopProgressBar();
            });
            return;
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка Torch");
        });
        // Torch is checked only after Python, CUDA and cuDNN are present, because every earlier
        // path either installed them or returned.
        if (!_requirementsVerifier.TorchInstalled())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Установка Torch");
            });
            _requirementsInstaller.InstallTorch();
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка клиента");
        });
        if (!_requirementsVerifier.UpToDateClientInstalled())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Обновление клиента");
            });
            _clientInstaller.InstallClient();
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Проверка сервера");
        });
        if (!_requirementsVerifier.UpToDateServerInstalled())
        {
            Dispatcher.Invoke(() =>
            {
                controlLoading.SetText("Обновление сервера");
            });
            // Unlike the other progress handlers, this one casts percent directly without .Value;
            // the truncation to a whole number is the same.
            _clientInstaller.ServerDownloadProgressChanged += (percent) =>
            {
                Dispatcher.Invoke(() =>
                {
                    controlLoading.SetText($"Обновление сервера: {(int)percent}%");
                });
            };
            _clientInstaller.InstallServer();
        }
        Dispatcher.Invoke(() =>
        {
            controlLoading.SetText("Запуск...");
        });
        // Application.Current.Shutdown is invoked through the dispatcher because it must run on
        // the UI thread that owns the application.
        _clientLauncher.LaunchClient();
        Dispatcher.Invoke(() =>
        {
            Application.Current.Shutdown();
        });
    }

    /// <summary>
    /// Sets the flag and disables the button before sending, so repeated clicks cannot post the
    /// request twice.
    /// </summary>
    private void btnSend_Click(object sender, RoutedEventArgs e)
    {
        _supportRequestSent = true;
        btnSend.IsEnabled = false;
        using (var client = new HttpClient())
        {
            // Both fields travel in the query string with an empty body. EscapeDataString encodes
            // "&" and "=", so "a&b" becomes "a%26b" and cannot split into extra parameters.
            var url =  $"{UrlConstants.SendSupportRequestUrl}?contact={Uri.EscapeDataString(tbxContact.Text ?? string.Empty)}&message={Uri.EscapeDataString(tbxMessage.Text ?? string.Empty)}";
            try
            {
                // .Result blocks until the response arrives. EnsureSuccessStatusCode throws on a
                // non-success status, so both network errors and server errors end in the failure
                // message.
                client.PostAsync(url, new StringContent(string.Empty)).Result.EnsureSuccessStatusCode();
                MessageBox.Show("Сообщение отправлено");
            }
            catch (Exception)
            {
                MessageBox.Show("Не удалось отправить сообщение :( Будем благодарны если свяжитесь с техподдержкой по контактам на https://game-helper.example");
            }
        }
    }
    /// <summary>
    /// Runs on each key release in the form and recomputes whether the button should be enabled.
    /// </summary>
    private void SupportKeyUp(object sender, KeyEventArgs e)
    {
        if (!string.IsNullOrEmpty(tbxContact.Text) && !string.IsNullOrEmpty(tbxMessage.Text) && !_supportRequestSent)
        {
            btnSend.IsEnabled = true;
        }
        else
        {
            btnSend.IsEnabled = false;
        }
    }
}
