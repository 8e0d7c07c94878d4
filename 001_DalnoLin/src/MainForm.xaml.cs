/*
 * The main window lets the user pick JPEG files (and PNG files when the licence allows it), choose
 * a template from a list sorted by DisplayOrder, edit that template's items, preview a photo and
 * launch a modal processing window. Shared state lives in static DalnoLin.Core.ServiceProvider
 * members (Branding's photo list and current photo, TemplateManager's current template, Settings)
 * and in the master view model bound as DataContext. A template selection rebuilds the property
 * editors and the black-and-white adjust panel. The start button then writes the adjust values
 * back into the template's items. Previews come from a double-click or a "Simulate" message, and
 * an update check runs on a background thread once the window has loaded.
 */
using CommunityToolkit.Mvvm.Messaging;
using DalnoLin.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalnoLin
{
    public partial class MainForm : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged, DalnoLin.Core.Interfaces.IMainWindowPlugin
    {
        /// <summary>
        /// Master view model, also set as the window's DataContext; MainVModel holds the photo
        /// list, step flags and preview, and AdjustViewModel holds the brightness/contrast sliders.
        /// </summary>
        private ViewModel.MasterViewModel m_viewModel;

        public string DisplayName { get; set; }

        /// <summary>
        /// Holds the most recent processing window; each start replaces it with a new one.
        /// </summary>
        private TaskProcessWnd m_taskProcessWnd;

        /// <summary>
        /// Gives the context menu the window's DataContext, then enables or shows its template
        /// items from the current template's state. Items are found by Name among the menu's direct
        /// MenuItem children only; a missing item is skipped.
        /// </summary>
        public void OnContextMenuOpened(object sender, RoutedEventArgs args)
        {
            var _ctx = sender as ContextMenu;
            _ctx.DataContext = base.DataContext;

            var _saveItem = _ctx.Items.OfType<MenuItem>().FirstOrDefault(i => i.Name == "SaveTemplate");
            if (_saveItem != null)
            {
                _saveItem.IsEnabled = DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate.IsEnabled;
            }
            var _updateItem = _ctx.Items.OfType<MenuItem>().FirstOrDefault(i => i.Name == "UpdateTemplate");
            if (_updateItem != null)
            {
                // Hidden keeps the item's space in the menu, unlike Collapsed.
                if (DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate.MAJAvailable)
                {
                    _updateItem.Visibility = Visibility.Visible;
                }
                else
                {
                    _updateItem.Visibility = Visibility.Hidden;
                }
            }
        }

        public MainForm()
        {
            // Close command binding is registered before InitializeComponent, so any control
            // created from XAML that raises ApplicationCommands.Close closes the window.
            base.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, args) => { base.Close(); }));
            this.InitializeComponent();

            m_viewModel = new ViewModel.MasterViewModel();

            // Add Sort Property in template list
            this.lstTemplate.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayOrder", ListSortDirection.Ascending));

            // Binding Master ViewModel to Window
            base.DataContext = m_viewModel;
            // Hidden alone still reserves layout space, so the width is also set to 0 until a
            // black-and-white template is selected.
            this.grpAdjust.Width = 0;
            this.grpAdjust.Visibility = Visibility.Hidden;

            // preview simulation message
            WeakReferenceMessenger.Default.Register<DalnoLin.Core.Classes.NotificationMessage>(this, (recipient, message) =>
            {
                // Uses the same guard as the double-click handler; Dispatcher.Invoke runs
                // SimulateImage on this window's UI thread whichever thread sends the message.
                if (message.Content == "Simulate")
                {
                    if (DalnoLin.Core.ServiceProvider.Branding.CurrentPhoto == null || DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate == null)
                    {
                        return;
                    }
                    this.Dispatcher.Invoke(() => SimulateImage());
                }
            });
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the main window asks the windows manager to run "All_Close".
            DalnoLin.Core.ServiceProvider.WindowsManager.ExecuteCommand("All_Close");
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Method
        #region for button or comboBox
        /// <summary>
        /// Step 3 is enabled only when at least one photo is loaded and a template is selected;
        /// every path that changes either one calls this again.
        /// </summary>
        private void EnableStep3()
        {
            if (DalnoLin.Core.ServiceProvider.Branding.PhotoList.Count > 0 && DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate != null)
            {
                m_viewModel.MainVModel.IsStep3Activated = true;
            }
            else
            {
                m_viewModel.MainVModel.IsStep3Activated = false;
            }
        }

        private void btn_ChooseFiles_Click(object sender, RoutedEventArgs e)
        {
            // Accepted extensions checked after the dialog; ";.png" is appended when UsePng is
            // set, so the check matches the filter offered.
            string acceptedFileExt = ".jpg;.jpeg";
            System.IO.DirectoryInfo curDirInfo = null;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            if (DalnoLin.Core.ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.UsePng)
            {
                dlg.Filter = "Format Images (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png|Format JPG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Format PNG (*.png)|*.png";
                acceptedFileExt += ";.png";
            }
            else
            {
                dlg.Filter = "Format JPG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Format Images (*.jpg;*.jpeg)|*.jpg;*.jpeg";
            }

            if (!Directory.Exists(DalnoLin.Core.ServiceProvider.Settings.SrcDirectory))
            {
                // An empty initial directory lets the dialog choose its own starting folder when
                // the saved one no longer exists.
                dlg.InitialDirectory = string.Empty;
            }
            else
            {
                dlg.InitialDirectory = DalnoLin.Core.ServiceProvider.Settings.SrcDirectory;
            }
            dlg.Multiselect = true;
            // GetValueOrDefault turns a null result into false, so a cancelled dialog changes
            // nothing.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                DalnoLin.Core.Classes.UiServices.SetBusyState();
                foreach (string fileName in dlg.FileNames)
                {
                    // Only the first selected file sets SrcDirectory: for "C:\Photos\a.jpg",
                    // Parent gives "C:\Photos", which the next dialog opens in.
                    if (curDirInfo == null)
                    {
                        curDirInfo = new DirectoryInfo(fileName);
                        DalnoLin.Core.ServiceProvider.Settings.SrcDirectory = curDirInfo.Parent.FullName;
                    }
                    var fileExt = System.IO.Path.GetExtension(fileName);
                    // The lowercased extension is compared against the accepted list, so ".JPG" is
                    // treated like ".jpg"; other files are skipped silently.
                    if (!acceptedFileExt.Contains(fileExt.ToLower()))
                    {
                        // do not add file
                    }
                    else
                    {
                        // A file whose full path is already in Branding.PhotoList is not added
                        // again.
                        if (!DalnoLin.Core.ServiceProvider.Branding.PhotoList.Where(_itemPhoto => _itemPhoto.FullFileName == fileName).Any())
                        {
                            DalnoLin.Devices.Log.Debug(" --- Ajout de la photo : " + fileName);
                            var _photo = new DalnoLin.Core.Classes.PhotoInfo
                            {
                                FileName = Path.GetFileName(fileName),
                                FullFileName = fileName,
                                IsNotValid = false,
                                IsLoaded = true
                            };
                            m_viewModel.MainVModel.PhotoLst.Add(_photo);
                        }
                    }
                }
                // The label is formatted with the Branding photo count after the loop, so it
                // reflects every photo held, not only this selection.
                m_viewModel.MainVModel.NbFilesSelected = string.Format(DalnoLin.Core.TranslationStrings.Step1_LabelNbFiles, DalnoLin.Core.ServiceProvider.Branding.PhotoList.Count.ToString());
                DalnoLin.Devices.Log.Info(" --- Nombre de photos ajoutées : " + m_viewModel.MainVModel.NbFilesSelected);
                EnableStep3();
                DalnoLin.Core.Classes.UiServices.SetBusyState();
            }
        }

        /// <summary>
        /// Does nothing on an empty list; otherwise it resets the count label, step 3 and the
        /// preview.
        /// </summary>
        private void btn_Clearlist_Click(object sender, RoutedEventArgs e)
        {
            if (DalnoLin.Core.ServiceProvider.Branding.PhotoList.Count > 0)
            {
                DalnoLin.Core.ServiceProvider.Branding.PhotoList.Clear();
                m_viewModel.MainVModel.NbFilesSelected = string.Format(DalnoLin.Core.TranslationStrings.Step1_LabelNbFiles, DalnoLin.Core.ServiceProvider.Branding.PhotoList.Count.ToString());
                EnableStep3();
                m_viewModel.MainVModel.previewImage = null;
            }
        }

        private void btn_StartProcess_Click(object sender, RoutedEventArgs e)
        {
            // A disabled template cannot be processed; the click is ignored.
            if (!DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate.IsEnabled)
            {
                return;
            }

            // Modification de l'item contrast & brightness (photo N&B) modifiée
            if (m_viewModel.MainVModel.IsAdjustVisible)
            {
                // The type is matched by exact runtime name, so only items whose class is
                // VariableImageItem itself get the slider values, and only those with a
                // black-and-white filter.
                foreach (DalnoLin.Core.Classes.VariableImageItem imageItem in DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate.ContentTemplate.ItemsList.Where(o => o.GetType().Name == "VariableImageItem").ToList())
                {
                    if (imageItem.ImgFilter == DalnoLin.Core.Classes.ImageFilter.BlackAndWhite)
                    {
                        imageItem.Adjust.Brightness = m_viewModel.AdjustViewModel.Brightness;
                        imageItem.Adjust.Constrast = m_viewModel.AdjustViewModel.Contrast;
                    }
                }
            }

            // Called after the slider values are written into the items, so it receives the
            // adjusted template.
            DalnoLin.Core.ServiceProvider.TemplateManager.UpdateUsingTemplate(DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate);
            m_taskProcessWnd = new TaskProcessWnd
            {
                Owner = this
            };
            // Modal: this handler returns only when the processing window closes.
            m_taskProcessWnd.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the property editors and the adjust panel for the newly selected template.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview of the old template is dropped before any other check.
            this.m_viewModel.MainVModel.previewImage = null;
            if (propertyStackPanel is null)
            {
                return;
            }
            propertyStackPanel.Children.Clear();
            int itemPropertyCount = 0;

            // With no current template, the list is moved to its first entry and nothing is built.
            if (DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate is null)
            {
                this.lstTemplate.SelectedIndex = 0;
                return;
            }
            // Items are grouped by ItemName and only the first of each group gets an editor: three
            // items named "Title" yield one editor bound to the first. Items with a null ItemName
            // get none.
            var _itemGpByName = (from _drawItem in DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate.ContentTemplate.ItemsList
                                 where _drawItem.ItemName != null
                                 group _drawItem by _drawItem.ItemName into grp
                                 select grp.First()).ToList();

            bool hasBlackAndWhiteItem = false;
            // Sliders and the saved adjustment are reset to 0 first, so a template with no
            // black-and-white item never shows values left from the previous one.
            m_viewModel.AdjustViewModel.Contrast = 0;
            m_viewModel.AdjustViewModel.Brightness = 0;
            m_viewModel.AdjustViewModel.SaveAdjust = new DalnoLin.Core.Classes.Adjust { Brightness = 0, Constrast = 0 };

            foreach (var _itemProperty in _itemGpByName)
            {
                switch (_itemProperty.GetType().Name)
                {
                    case "DrawTextItem":
                        {
                            // Items with a non-empty RessName get no editor and are not counted;
                            // the same rule holds for the next three cases.
                            if (!string.IsNullOrEmpty(_itemProperty.RessName))
                            {
                                break;
                            }
                            itemPropertyCount++;
                            var drawTextItem_ctrl = new Controls.ctrlTextEdit((DalnoLin.Core.Classes.DrawTextItem)_itemProperty);
                            drawTextItem_ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
                            propertyStackPanel.Children.Add(drawTextItem_ctrl);
                            break;
                        }

                    case "DrawCenteredTextItem":
                        {
                            if (!string.IsNullOrEmpty(_itemProperty.RessName))
                            {
                                break;
                            }
                            itemPropertyCount++;
                            var centeredDrawTextWOFont_ctrl = new Controls.ctrlTextWOFontEdit((DalnoLin.Core.Classes.DrawCenteredTextItem)_itemProperty);
                            centeredDrawTextWOFont_ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
                            propertyStackPanel.Children.Add(centeredDrawTextWOFont_ctrl);
                            break;
                        }

                    case "FixedImageItem":
                        {
                            if (!string.IsNullOrEmpty(_itemProperty.RessName))
                            {
                                break;
                            }
                            itemPropertyCount++;
                            var fixedImageItem_ctrl = new Controls.ctrlFixedImage();
                            fixedImageItem_ctrl.DataContext = _itemProperty;
                            fixedImageItem_ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
                            propertyStackPanel.Children.Add(fixedImageItem_ctrl);
                            break;
                        }

                    case "QRCodeItem":
                        {
                            if (!string.IsNullOrEmpty(_itemProperty.RessName))
                            {
                                break;
                            }
                            itemPropertyCount++;
                            var QRCodeTextItem_ctrl = new Controls.ctrlTextQRCode();
                            QRCodeTextItem_ctrl.DataContext = _itemProperty;
                            QRCodeTextItem_ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
                            propertyStackPanel.Children.Add(QRCodeTextItem_ctrl);
                            break;
                        }

                    case "VariableImageItem":
                        {
                            // Only black-and-white image items bring up the adjust panel; they add
                            // no editor and do not count towards itemPropertyCount.
                            if (((DalnoLin.Core.Classes.VariableImageItem)_itemProperty).ImgFilter == DalnoLin.Core.Classes.ImageFilter.BlackAndWhite)
                            {
                                hasBlackAndWhiteItem = true;
                                var _imageItem = (DalnoLin.Core.Classes.VariableImageItem)_itemProperty;
                                m_viewModel.AdjustViewModel.Item = DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate;
                                // A stored 0/0 adjustment leaves the reset values in place; if
                                // several items have a non-zero adjustment, the last one in the
                                // grouped list wins.
                                if (_imageItem.Adjust.Constrast != 0 || _imageItem.Adjust.Brightness != 0)
                                {
                                    m_viewModel.AdjustViewModel.Contrast = _imageItem.Adjust.Constrast;
                                    m_viewModel.AdjustViewModel.Brightness = _imageItem.Adjust.Brightness;
                                    m_viewModel.AdjustViewModel.SaveAdjust = new DalnoLin.Core.Classes.Adjust { Constrast = _imageItem.Adjust.Constrast, Brightness = _imageItem.Adjust.Brightness };
                                }
                            }
                            break;
                        }
                }
            }

            // The property group is shown only when at least one editor was added.
            if (itemPropertyCount > 0)
            {
                grpProperty.Visibility = Visibility.Visible;
            }
            else
            {
                grpProperty.Visibility = Visibility.Hidden;
            }

            if (hasBlackAndWhiteItem)
            {
                DalnoLin.Devices.Log.Info(" --- Modèle avec un filtre N&B");
                m_viewModel.MainVModel.IsAdjustVisible = true;
                grpAdjust.Visibility = Visibility.Visible;
                // A width of 300 is given only while the panel is visible; hiding it sets the
                // width back to 0 so it takes no layout space.
                grpAdjust.Width = 300;
            }
            else
            {
                m_viewModel.MainVModel.IsAdjustVisible = false;
                grpAdjust.Visibility = Visibility.Hidden;
                grpAdjust.Width = 0;
            }

            EnableStep3();
        }

        /// <summary>
        /// Previews only when both a current photo and a current template exist.
        /// </summary>
        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DalnoLin.Core.ServiceProvider.Branding.CurrentPhoto == null || DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate == null)
            {
                return;
            }
            this.Dispatcher.Invoke(() => SimulateImage());
        }

        /// <summary>
        /// Renders the current photo through the current template and shows the result as the
        /// preview; a disabled template does nothing.
        /// </summary>
        public void SimulateImage()
        {
            if (!DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate.IsEnabled)
            {
                return;
            }

            DalnoLin.Core.Classes.UiServices.SetBusyState();
            try
            {
                // The result is built from the template, the output options and the destination
                // folder; a null result is reported like an exception.
                var _preview = DalnoLin.Core.ServiceProvider.Branding.CurrentPhoto.SimulateTemplate(DalnoLin.Core.ServiceProvider.TemplateManager.CurrentTemplate, DalnoLin.Core.ServiceProvider.OutputOptions, DalnoLin.Core.ServiceProvider.Settings.DestDirectory);

                if (_preview == null)
                {
                    ShowPreviewError();
                    return;
                }
                m_viewModel.MainVModel.previewImage = _preview;
            }
            catch (Exception exception)
            {
                // Any other rendering failure throws here: the user is told as for a null result.
                DalnoLin.Devices.Log.Error("Erreur lors de la génération de l'aperçu", exception);
                ShowPreviewError();
            }
            DalnoLin.Core.Classes.UiServices.SetBusyState();
        }

        /// <summary>
        /// Shared by the null-result and exception paths, so both give the user the same message.
        /// </summary>
        private static void ShowPreviewError()
        {
            MessageBox.Show("Un problème est survenue lors de la génération de l'aperçu." + Environment.NewLine +
                           "Il se peut que le fichier lu en entrée soit corrompu ou bloqué par un autre processus.", "Erreur lors de la génération de l'aperçu !", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion for button or comboBox

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The update check runs on its own thread, so its sleep and the settings save do not
            // block the UI.
            System.Threading.Thread thread = new System.Threading.Thread(CheckForUpdate);
            thread.Start();
        }

        private void CheckForUpdate()
        {
            // The check proceeds only when more than 7 days have passed: 8 days since the last
            // check proceeds, exactly 7.0 does not. It also needs branding to allow it, and if
            // branding refuses, the date is not updated.
            if ((DateTime.Now - DalnoLin.Core.ServiceProvider.Settings.LastUpdateCheckDate).TotalDays > 7)
            {
                if (!DalnoLin.Core.ServiceProvider.Branding.CheckForUpdate)
                {
                    return;
                }
                System.Threading.Thread.Sleep(2000);
                // The date is saved before the update window is shown, so the next check waits
                // another 7 days even if that window fails.
                DalnoLin.Core.ServiceProvider.Settings.LastUpdateCheckDate = DateTime.Now;
                DalnoLin.Core.ServiceProvider.Settings.Save();

                // The update window is created through the Dispatcher because this method runs off
                // the UI thread.
                this.Dispatcher.Invoke(() => DalnoLin.Windows.NewVersionWnd.CheckForUpdate(DalnoLin.Core.Classes.Settings.AppName, false));
            }
        }
        #endregion Method


        /// <summary>
        /// Explicit interface member that forwards to the window's own Show.
        /// </summary>
        void DalnoLin.Core.Interfaces.IMainWindowPlugin.Show()
        {
            base.Show();
        }
    }
}
