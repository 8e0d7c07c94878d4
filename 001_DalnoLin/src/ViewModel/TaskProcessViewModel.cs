/*
 * Holds the state of a task form: text fields for prefix, suffix, task name and directory, several
 * flags, a processed count and maximum, messages, play and stop button states, and an elapsed-time
 * display. Validation goes through IDataErrorInfo: the indexer checks TaskName, DirectoryName and
 * SuffixValue, and Error joins their messages. A DispatcherTimer ticking once a second drives
 * TimerValue, and callers start and stop it through StartTimer and StopTimer. Every property
 * setter raises its change notification, even when the value is unchanged.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.ComponentModel;

using DalnoLin.Core;

namespace DalnoLin.ViewModel
{
    public class TaskProcessViewModel : ObservableObject, IDataErrorInfo
    {
        #region private fields
        
        /// <summary>
        /// Created in the constructor on the dispatcher of the creating thread, so its Tick handler
        /// updates bound properties on that thread.
        /// </summary>
        DispatcherTimer dispatcherTimer;
        string m_prefixValue;
        string m_suffixValue;
        int m_nbProcessed;
        int m_maxTasks;
        string m_workingMessage;
        string m_progressBarLabelMessage;
        private bool m_playEnabled;
        private bool m_stopEnabled;
        private string m_directoryName;
        private string m_taskName;
        private string m_timerValue;
        private bool m_addFileName;
        private bool m_modeRGB;
        private string m_chooseFileNameDirection;
        private bool m_isTaskEnabled;
        private bool m_isPrefixeEnabled;
        private Visibility m_informationVisibility;
        #endregion

        #region properties

        public bool AddFileName
        {
            get { return m_addFileName; }

            set
            {
                m_addFileName = value;
                OnPropertyChanged("AddFileName");
            }
        }

        public bool ModeRGB
        {
            get { return m_modeRGB; }

            set
            {
                m_modeRGB = value;
                OnPropertyChanged("ModeRGB");
            }
        }

        public string ChooseFileNameDirection
        {
            get { return m_chooseFileNameDirection; }

            set
            {
                m_chooseFileNameDirection = value;
                OnPropertyChanged("ChooseFileNameDirection");
            }
        }

        /// <summary>
        /// Decides which field is required: true makes TaskName required, false makes SuffixValue
        /// required.
        /// </summary>
        public bool IsTaskEnable
        {
            get { return m_isTaskEnabled; }

            set
            {
                m_isTaskEnabled = value;
                OnPropertyChanged("IsTaskEnable");
            }
        }

        public bool IsPrefixeEnable
        {
            get { return m_isPrefixeEnabled; }

            set
            {
                m_isPrefixeEnabled = value;
                OnPropertyChanged("IsPrefixeEnable");
            }
        }

        public string PrefixValue
        {
            get { return m_prefixValue; }
            
            set
            {
                m_prefixValue = value;
                OnPropertyChanged("PrefixValue");
            }
        }

        public string SuffixValue
        {
            get
            {
                return m_suffixValue;
            }
            
            set
            {
                m_suffixValue = value;
                OnPropertyChanged("SuffixValue");
            }
        }

        /// <summary>
        /// Written only by the tick handler as hh:mm:ss; it stays null until the first tick, and
        /// StopTimer leaves the last text in place.
        /// </summary>
        public string TimerValue
        {
            get
            {
                return m_timerValue;
            }

            set
            {
                m_timerValue = value;
                OnPropertyChanged("TimerValue");
            }
        }

        public string DirectoryName
        {
            get
            {
                return m_directoryName;
            }
            
            set
            {
                m_directoryName = value;
                OnPropertyChanged("DirectoryName");
            }
        }

        public string TaskName
        {
            get
            {
                return m_taskName;
            }
            
            set
            {
                m_taskName = value;
                OnPropertyChanged("TaskName");
            }
        }

        public int MaxOfTasks
        {
            get
            {
                return m_maxTasks;
            }
            
            set
            {
                m_maxTasks = value;
                OnPropertyChanged("MaxOfTasks");
            }
        }

        public bool PlayEnabled
        {
            get { return m_playEnabled; }
            
            set
            {
                m_playEnabled = value;
                OnPropertyChanged("PlayEnabled");
            }
        }

        public bool StopEnabled
        {
            get { return m_stopEnabled; }
            
            set
            {
                m_stopEnabled = value;
                OnPropertyChanged("StopEnabled");
            }
        }

        public int NbProcessed
        {
            get { return m_nbProcessed; }
            
            set
            {
                m_nbProcessed = value;
                OnPropertyChanged("NbProcessed");
            }
        }

        public string WorkingMessage
        {
            get { return m_workingMessage; }
            
            set
            {
                m_workingMessage = value;
                OnPropertyChanged("WorkingMessage");
            }
        }
        
        public string ProgressBarMessage{
            
            get
            {
                return m_progressBarLabelMessage;
            }
            
            set
            {
                m_progressBarLabelMessage = value;
                OnPropertyChanged("ProgressBarMessage");
            }
        }

        /// <summary>
        /// Never set in the constructor, so it starts as Visible, the enum's default value.
        /// </summary>
        public Visibility IsInformationVisible
        {
            get
            {
                return m_informationVisibility;
            }
            
            set
            {
                m_informationVisibility = value;
                OnPropertyChanged("IsInformationVisible");
            }
        }

        #endregion

        #region IDataErrorInfo

        public string Error
        {
            get
            {
                // Rebuilt from the current values on each read: one line per field that fails its check.
                var combinedError = new StringBuilder();
                // Only these three names are checked. With IsTaskEnable true, TaskName empty and
                // DirectoryName set, the result is one RequiredField line ending in CR LF; with no
                // failure it is an empty string, not null.
                foreach (var columnName in new[] { "TaskName", "DirectoryName", "SuffixValue" })
                {
                    if (this[columnName] != null)
                        combinedError.Append(this[columnName] + "\r\n");
                }
                return combinedError.ToString();
            }
        }

        /// <summary>
        /// Gives null for a valid field and for any unlisted name, which WPF treats as no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    case "TaskName":
                        // Required only while IsTaskEnable is true.
                        if (string.IsNullOrEmpty(TaskName) && IsTaskEnable)
                        {
                            result = TranslationStrings.RequiredField;
                        }
                        break;
                    case "DirectoryName":
                        // Required whatever the flags are.
                        if (string.IsNullOrEmpty(DirectoryName))
                        {
                            result = TranslationStrings.RequiredField;
                        }
                        break;
                    case "SuffixValue":
                        // Required only while IsTaskEnable is false, the reverse of TaskName, so
                        // at most one of the two can fail at a time.
                        if (string.IsNullOrEmpty(SuffixValue) && IsTaskEnable == false)
                        {
                            result = TranslationStrings.RequiredField;
                        }
                        break;
                }

                return result;
            }
        }
        #endregion

        #region ctor

        public TaskProcessViewModel()
        {
            NbProcessed = 0;
            StopEnabled = false;
            PlayEnabled = true;
            ProgressBarMessage = string.Empty;
            WorkingMessage = string.Empty;

            // Only the handler and interval are set here; the timer stays idle until StartTimer is
            // called.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // Each tick adds one second to m_elapsedTime instead of reading a clock, so the display
            // counts ticks rather than wall time.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            m_elapsedTime = new TimeSpan(0, 0, 0);

            // Starting true makes TaskName and DirectoryName required and SuffixValue optional.
            IsTaskEnable = true;
            IsPrefixeEnable = true;
            ModeRGB = true;
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Example: after 3725 ticks the display reads 01:02:05. Only the Hours component is
            // shown, so 90000 ticks (25 hours) reads 01:00:00 because the whole day is dropped.
            m_elapsedTime = m_elapsedTime.Add(new TimeSpan(0, 0, 1));
            TimerValue = string.Format("{0}:{1}:{2}", m_elapsedTime.Hours.ToString("D2"), m_elapsedTime.Minutes.ToString("D2"), m_elapsedTime.Seconds.ToString("D2"));
        }

        #endregion

        #region Method

        /// <summary>
        /// Does not reset m_elapsedTime. Counting continues from its current value, which is zero
        /// after construction or StopTimer.
        /// </summary>
        public void StartTimer()
        {
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Zeroing the count means the next StartTimer counts from zero again, first showing
        /// 00:00:01 after one tick; until then TimerValue keeps the last text shown.
        /// </summary>
        public void StopTimer()
        {
            dispatcherTimer.Stop();
            m_elapsedTime = new TimeSpan(0, 0, 0);
        }

        /// <summary>
        /// Advanced only by the tick handler and reset only by the constructor and StopTimer.
        /// </summary>
        private TimeSpan m_elapsedTime;

        #endregion
    }
}
