/*
 * Window that collects output naming options and runs the current template over every photo in the
 * branding list in parallel. Start cleans the prefix and suffix text, pushes pending bindings and
 * checks the view model's IDataErrorInfo. It then copies the options into the shared OutputOptions
 * and Settings. The run uses ForEachAsync with the processor count, reporting each result to the
 * view model through the dispatcher, and Stop cancels the current token. After the latest run ends
 * or is cancelled, any error report opens in Notepad, the output folder opens and the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Interfaces;
using DalnoLin.Devices;
using DalnoLin.ViewModel;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace DalnoLin.Windows;

/// <summary>
/// Logique d'interaction pour TaskProcessWnd.xaml
/// </summary>
public partial class TaskProcessWnd : MetroWindow, IWindow, INotifyPropertyChanged
{
    private readonly TaskProcessViewModel m_viewModel;

    /// <summary>
    /// Holds the source of the most recent run. A newer start replaces it, which is how an older
    /// run detects that it is no longer current.
    /// </summary>
    private CancellationTokenSource _cts;

    /// <summary>
    /// Explicit interface member, so IWindow reads the WPF IsVisible of this window.
    /// </summary>
    bool IWindow.IsVisible => base.IsVisible;

    public virtual event PropertyChangedEventHandler PropertyChanged;

    public virtual void NotifyPropertyChanged(string info)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }

    public TaskProcessWnd()
    {
        this.m_viewModel = new TaskProcessViewModel();
        this.InitializeComponent();
        base.DataContext = this.m_viewModel;
    }

    private void btn_StopProcess_Click(object sender, RoutedEventArgs e)
    {
        this.ExecuteCommand("TaskProcess_StopProcess");
    }

    private void btn_StartProcess_Click(object sender, RoutedEventArgs e)
    {
        // Prefix and suffix are cleaned and written straight into the view model before
        // validation. For example, "Été/1" becomes "Ete1".
        this.m_viewModel.PrefixValue = this.cleanString(this.RemoveDiacritics(this.prefixValue.Text));
        this.m_viewModel.SuffixValue = this.cleanString(this.RemoveDiacritics(this.suffixValue.Text));
        // UpdateSource pushes each text box's current text into the view model, so the
        // IDataErrorInfo checks below see it and not the last committed value.
        var taskNameBinding = this.taskName.GetBindingExpression(TextBox.TextProperty);
        taskNameBinding.UpdateSource();
        var directoryNameBinding = this.DirectoryName.GetBindingExpression(TextBox.TextProperty);
        directoryNameBinding.UpdateSource();
        var suffixValueBinding = this.suffixValue.GetBindingExpression(TextBox.TextProperty);
        suffixValueBinding.UpdateSource();
        var errorMessage = string.Empty;
        if (!this.IsValid("TaskName", out errorMessage))
        {
            var validationError = new ValidationError(new ExceptionValidationRule(), taskNameBinding, errorMessage,
                null);
            Validation.MarkInvalid(taskNameBinding, validationError);
        }

        if (!this.IsValid("DirectoryName", out errorMessage))
        {
            var validationError = new ValidationError(new ExceptionValidationRule(), directoryNameBinding, errorMessage,
                null);
            Validation.MarkInvalid(directoryNameBinding, validationError);
        }

        if (!this.IsValid("SuffixValue", out errorMessage))
        {
            var validationError = new ValidationError(new ExceptionValidationRule(), suffixValueBinding, errorMessage,
                null);
            Validation.MarkInvalid(suffixValueBinding, validationError);
        }

        // Only task name and directory errors block the start. A suffix error is shown on its
        // field, but the run still proceeds.
        if (taskNameBinding.HasError || directoryNameBinding.HasError)
        {
            return;
        }

        this.ExecuteCommand("TaskProcess_StartProces");
    }

    private bool IsValid(string path, out string errorMessage)
    {
        // The IDataErrorInfo indexer returns the message for a property name, and null or empty
        // means valid. The cast relies on the DataContext set in the constructor.
        errorMessage = ((IDataErrorInfo)base.DataContext)[path];
        return string.IsNullOrEmpty(errorMessage);
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
    }

    /// <summary>
    /// Command strings other than the two cases fall through the switch without effect.
    /// </summary>
    public async void ExecuteCommand(string cmd)
    {
        switch (cmd)
        {
            case "TaskProcess_StopProcess":
                // Cancelling only signals the token. The start branch, still awaiting
                // ForEachAsync, handles the cancellation and the ending.
                this._cts.Cancel();
                this.m_viewModel.PlayEnabled = true;
                this.m_viewModel.StopEnabled = false;
                break;
            case "TaskProcess_StartProces":
            {
                // Options go into the shared ServiceProvider objects, because each photo's
                // ProcessTemplateAsync receives OutputOptions and the destination from Settings.
                ServiceProvider.OutputOptions.TaskName = this.m_viewModel.TaskName ?? string.Empty;              
                ServiceProvider.OutputOptions.PrefixValue = this.m_viewModel.PrefixValue;
                ServiceProvider.OutputOptions.SuffixValue = this.m_viewModel.SuffixValue;
                
                ServiceProvider.Settings.AddFileName = this.m_viewModel.AddFileName;
                ServiceProvider.Settings.ChooseFileNameDirection = this.m_viewModel.ChooseFileNameDirection;
                
                
                this.m_viewModel.PlayEnabled = false;
                this.m_viewModel.StopEnabled = true;
                // Resetting the count makes the progress text start again from 1 of MaxOfTasks.
                this.m_viewModel.NbProcessed = 0;
                if (this._cts != null)
                {
                    this._cts.Cancel();
                }

                // Each run keeps its own source: a run stopped and replaced by a newer one must not
                // dispose the newer source, nor end the window while the newer run goes on.
                var cts = new CancellationTokenSource();
                this._cts = cts;
                this.m_viewModel.StartTimer();
                try
                {
                    // The callback captures the local cts and not _cts, so a later start cannot
                    // change which token this run checks.
                    await ServiceProvider.Branding.PhotoList.ForEachAsync(Environment.ProcessorCount, async (_photoObject) =>
                    {
                        // Raise the exception if we received a cancellation request.
                        cts.Token.ThrowIfCancellationRequested();

                        var result = await _photoObject.ProcessTemplateAsync(
                            ServiceProvider.TemplateManager.CurrentTemplate,  // template
                            ServiceProvider.OutputOptions,                    // task
                            ServiceProvider.Settings.DestDirectory,           // destination folder
                            this.m_viewModel.ModeRGB);
                        this.OnWorkerInProgress(result.Message);
                    });
                }
                catch (OperationCanceledException)
                {
                    // A cancelled run that a newer start has replaced leaves quietly. The finally
                    // block still disposes its own source.
                    if (this._cts != cts)
                    {
                        return;
                    }

                    this.OnWorkerMethodComplete(TranslationStrings.ProcessingCancelled);
                }
                finally
                {
                    cts.Dispose();
                }

                if (this._cts != cts)
                {
                    return;
                }

                // Reached after both normal completion and cancellation, so the report, end
                // message, folder opening and closing follow the latest run.
                this.WriteDumpFile();

                // Both messages are posted in order to the dispatcher, so on a stopped run the
                // final working message is ProcessingEnded.
                this.OnWorkerMethodComplete(TranslationStrings.ProcessingEnded);
                this.m_viewModel.StopTimer();
                // Opens the task folder under DestDirectory with the shell. An empty TaskName
                // makes Path.Combine return DestDirectory itself.
                Process.Start(Path.Combine(ServiceProvider.Settings.DestDirectory,
                    ServiceProvider.OutputOptions.TaskName));
                this.Close();
                break;
            }
        }
    }

    private void WriteDumpFile()
    {
        // Gathers one line per photo with a non-empty ErrorReason. With none, nothing is written
        // or opened.
        var sError = "";
        foreach (var photo in ServiceProvider.Branding.PhotoList)
        {
            if (!string.IsNullOrEmpty(photo.ErrorReason))
            {
                sError += "-- " + photo.FileName + " : " + photo.ErrorReason +
                          Environment.NewLine;
            }
        }

        if (!string.IsNullOrEmpty(sError))
        {
            var text = @"Des erreurs se sont produites lors du traitement des fichiers ci-dessous :" +
                       Environment.NewLine +
                       "Pour corriger, vérifier les points suivants :" +
                       Environment.NewLine +
                       "1. Vérifiez les Permissions d’Écriture sur le Dossier Cible" +
                       Environment.NewLine +
                       "2. Assurez-vous que le Fichier n’est pas Verrouillé ou Utilisé par un Autre Processus" +
                       Environment.NewLine + "3. Assurez-vous que le fichier source n'est pas corrompu" +
                       Environment.NewLine +
                       Environment.NewLine;

            // The report is UTF-8 encoded into memory and copied into a fresh temporary file,
            // which Notepad then opens. The file is not deleted here.
            using (var memoryStream = new MemoryStream())
            {
                var bytes = Encoding.UTF8.GetBytes(text + sError);
                memoryStream.Write(bytes, 0, bytes.Length);
                memoryStream.Seek(0, SeekOrigin.Begin);

                var tempFilePath = Path.GetTempFileName();
                using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                {
                    memoryStream.CopyTo(fileStream);
                }

                Process.Start("notepad.exe", tempFilePath);
            }
        }
    }

    private void OnWorkerInProgress(string message)
    {
        // Results may arrive from other threads. Posting to the dispatcher makes the NbProcessed
        // increment and the message updates happen one at a time on the UI thread.
        base.Dispatcher.BeginInvoke(new Action(delegate
        {
            m_viewModel.NbProcessed++;
            m_viewModel.ProgressBarMessage = string.Format(TranslationStrings.MsgActionInProgress,
                m_viewModel.NbProcessed.ToString(), m_viewModel.MaxOfTasks.ToString());
            m_viewModel.WorkingMessage = message;
        }), Array.Empty<object>());
    }

    private void OnWorkerMethodComplete(string message)
    {
        base.Dispatcher.BeginInvoke(new Action(delegate
        {
            m_viewModel.ProgressBarMessage = string.Empty;
            m_viewModel.WorkingMessage = message;
            // Both buttons end disabled, so a finished or cancelled window cannot be started
            // again.
            m_viewModel.PlayEnabled = false;
            m_viewModel.StopEnabled = false;
        }), Array.Empty<object>());
    }

    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // MaxOfTasks is fixed when the window loads. A destination that no longer exists is shown
        // blank instead of its old path.
        this.m_viewModel.MaxOfTasks = ServiceProvider.Branding.PhotoList.Count;
        this.m_viewModel.NbProcessed = 0;
        if (!Directory.Exists(ServiceProvider.Settings.DestDirectory))
        {
            this.m_viewModel.DirectoryName = string.Empty;
        }
        else
        {
            this.m_viewModel.DirectoryName = ServiceProvider.Settings.DestDirectory;
        }

        this.m_viewModel.AddFileName = ServiceProvider.Settings.AddFileName;
        this.m_viewModel.ChooseFileNameDirection = ServiceProvider.Settings.ChooseFileNameDirection;
    }

    private void btnChooseDirectory_Click(object sender, RoutedEventArgs e)
    {
        var folderBrowserDialog = new FolderBrowserDialog();
        folderBrowserDialog.SelectedPath = ServiceProvider.Settings.DestDirectory;
        folderBrowserDialog.ShowNewFolderButton = true;
        var dialogResult = folderBrowserDialog.ShowDialog();
        // Cancelling the dialog leaves the setting unchanged, but the field is still refreshed
        // from Settings.
        if (dialogResult == System.Windows.Forms.DialogResult.OK)
        {
            ServiceProvider.Settings.DestDirectory = folderBrowserDialog.SelectedPath;
        }

        this.m_viewModel.DirectoryName = ServiceProvider.Settings.DestDirectory;
    }

    /// <summary>
    /// The overload with a parameter does nothing. The buttons use the single-string overload.
    /// </summary>
    public void ExecuteCommand(string cmd, object param)
    {
    }

    public string cleanString(string _stringOrigin)
    {
        // Removes apostrophe, backslash, slash, colon, asterisk, question mark, double quote,
        // angle brackets and pipe. For example, a:b|c becomes abc.
        var _forbiddenCharacters = new System.Text.RegularExpressions.Regex("['\\\\/:*?\"<>|]");
        return _forbiddenCharacters.Replace(_stringOrigin, "");
    }

    public string RemoveDiacritics(string s)
    {
        // FormD splits accented letters into a base letter plus combining marks, and only
        // NonSpacingMark characters are dropped. So é becomes e, while a letter with no
        // decomposition, such as ø, stays as it is, and the result stays decomposed.
        string normalizedString = s.Normalize(NormalizationForm.FormD);
        StringBuilder stringBuilder = new StringBuilder();

        for (int i = 0; i < normalizedString.Length; i++)
        {
            char c = normalizedString[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                stringBuilder.Append(c);
        }

        return stringBuilder.ToString();
    }
}
