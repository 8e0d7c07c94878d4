/*
 * Main view model for the template workspace. It exposes the branding photo list, the template
 * list sorted by DisplayOrder, and counts of new and updatable templates, all read from
 * ServiceProvider. Each template command calls the template manager and then raises the
 * ListTemplate change, because that property builds a new sorted list on each read instead of
 * holding one. The update and check commands also recount the badges, and NbBadged is derived from
 * both counts, so each count setter raises its change as well.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DalnoLin.Core;
using DalnoLin.Core.Classes;

using DalnoLin.Windows;


namespace DalnoLin.ViewModel
{
	public class MainViewModel : ObservableObject
    {
        #region Properties

        /// <summary>
        /// Returns the branding's own collection, so additions and removals there notify bound
        /// views directly.
        /// </summary>
        public ObservableCollection<PhotoInfo> PhotoLst => ServiceProvider.Branding.PhotoList;
        /// <summary>
        /// Builds a new List on every read, ascending by DisplayOrder; orders 3, 1, 2 come out 1,
        /// 2, 3, and ties keep the manager's order. Views see changes only when the ListTemplate
        /// change is raised.
        /// </summary>
        public List<TemplateItem> ListTemplate => ServiceProvider.TemplateManager.TemplateList.OrderBy(o => o.DisplayOrder).ToList(); 

        public RelayCommand DownloadTemplateCommand { get; set; }
        public RelayCommand SaveTemplateCommand     { get; set; }
        public RelayCommand DeleteTemplateCommand   { get; set; }
        public RelayCommand UpdateTemplateCommand   { get; set; }
        public RelayCommand CheckTemplateCommand    { get; set; }

        private bool m_isAdjustVisible;
        public bool IsAdjustVisible
        {
            get {return m_isAdjustVisible;}

            set
            {
                m_isAdjustVisible = value;  
                OnPropertyChanged("IsAdjustVisible");
            }
        }

        private string m_nbFilesSelected;
        private bool m_isStep3Activated;

        private bool m_isBetaVersion;
        public bool IsBetaVersion
        {
            get { return m_isBetaVersion; }

            set
            {
                m_isBetaVersion = value;
                OnPropertyChanged("IsBetaVersion");
            }
        }

        private BitmapImage m_previewImage;
        /// <summary>
        /// The notified name matches this lower-case property name exactly; renaming one without
        /// the other stops bindings from updating.
        /// </summary>
        public BitmapImage previewImage
        {
            get { return m_previewImage; }

            set
            {
                m_previewImage = value;
                OnPropertyChanged("previewImage");
            }
        }
        #endregion

        #region ctor

        public MainViewModel()
        {
                IsBetaVersion = false;
                IsStep3Activated = false;

                // Counts are taken here and recomputed only by the update and check commands;
                // download and delete leave them as they were.
                NbNewTemplates = ServiceProvider.TemplateManager.AuthorizeTemplateList.Count(o => o.IsNew);
                NbMAJTemplates = ServiceProvider.TemplateManager.AuthorizeTemplateList.Count(o => o.MAJAvailable);
            
                DownloadTemplateCommand = new RelayCommand(() =>
                {
                    DownloadTemplateWnd _downloadTemplate = new DownloadTemplateWnd();
                    _downloadTemplate.ShowDialog();

                    // Runs after the modal download dialog has closed, before the list change is
                    // raised.
                    ServiceProvider.TemplateManager.ResetTemplates();
                    OnPropertyChanged("ListTemplate");
                });

                SaveTemplateCommand = new RelayCommand(() =>
                {
                    // Unlike the other template commands, this raises no ListTemplate change.
                    ServiceProvider.TemplateManager.CurrentTemplate.SaveItem();
                });

                DeleteTemplateCommand = new RelayCommand(() =>
                {
                    // The manager is reset after the delete and before the change is raised, so
                    // bindings re-read the list only after both calls.
                    ServiceProvider.TemplateManager.DeleteCurrentTemplate();
                    ServiceProvider.TemplateManager.ResetTemplates();
                    OnPropertyChanged("ListTemplate");
                });

                UpdateTemplateCommand = new RelayCommand(() =>
                {
                    ServiceProvider.TemplateManager.UpdateCurrentTemplate();
                    NbNewTemplates = ServiceProvider.TemplateManager.AuthorizeTemplateList.Count(o => o.IsNew);
                    NbMAJTemplates = ServiceProvider.TemplateManager.AuthorizeTemplateList.Count(o => o.MAJAvailable);
                    OnPropertyChanged("ListTemplate");
                });

                CheckTemplateCommand = new RelayCommand(() =>
                {
                    ServiceProvider.TemplateManager.CheckTemplate();
                    NbNewTemplates = ServiceProvider.TemplateManager.AuthorizeTemplateList.Count(o => o.IsNew);
                    NbMAJTemplates = ServiceProvider.TemplateManager.AuthorizeTemplateList.Count(o => o.MAJAvailable);                   
                    OnPropertyChanged("ListTemplate");
                });
        }

        #endregion

        #region Methods / Commands

        private int m_nbNewTemplates;
        public int NbNewTemplates
        {
            get
            {
                return m_nbNewTemplates;
            }
            
            set
            {
                m_nbNewTemplates = value;
                OnPropertyChanged("NbNewTemplates");
                // NbBadged is computed from both counts, so its change is raised alongside this
                // one.
                OnPropertyChanged("NbBadged");

            }
        }

        private int m_nbMAJTemplates;
        public int NbMAJTemplates
        {
            get
            {
                return m_nbMAJTemplates;
            }
            
            set
            {
                m_nbMAJTemplates = value;
                OnPropertyChanged("NbMAJTemplates");
                OnPropertyChanged("NbBadged");

            }
        }

        /// <summary>
        /// For example, 2 new and 3 updatable templates give a badge of 5.
        /// </summary>
        public int NbBadged => NbMAJTemplates + NbNewTemplates; 

        public string NbFilesSelected
        {
            get
            {
                return m_nbFilesSelected;
            }
            
            set
            {
                m_nbFilesSelected = value;
                OnPropertyChanged("NbFilesSelected");
            }
        }

        public bool IsStep3Activated
        {
            get
            {
                return m_isStep3Activated;
            }
            
            set
            {
                m_isStep3Activated = value;
                OnPropertyChanged("IsStep3Activated");
            }
        }
        #endregion
    }
}
