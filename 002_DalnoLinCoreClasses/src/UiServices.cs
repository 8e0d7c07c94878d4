/*
 * Shows the wait cursor over the whole application until the WPF dispatcher has no pending work
 * left.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Curseur d'attente jusqu'à ce que le dispatcher soit de nouveau inoccupé.
    /// </summary>
    public static class UiServices
    {
        private static bool m_isBusy;

        public static void SetBusyState()
        {
            SetBusyState(true);
        }

        private static void SetBusyState(bool _busy)
        {
            // Repeat calls while busy return here, so only one idle timer is ever pending.
            if (_busy == m_isBusy)
            {
                return;
            }
            m_isBusy = _busy;
            Mouse.OverrideCursor = _busy ? Cursors.Wait : null;
            if (_busy)
            {
                // This constructor starts the timer at once. A zero interval at ApplicationIdle
                // priority makes it tick only after higher-priority work, including rendering, is
                // done. The tick then clears the cursor and stops the timer.
                new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (sender, e) =>
                {
                    SetBusyState(false);
                    ((DispatcherTimer)sender).Stop();
                }, Application.Current.Dispatcher);
            }
        }
    }
}
