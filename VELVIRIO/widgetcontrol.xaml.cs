/*
 * Shows CPU load in a widget, either as one total percentage or as a per-logical-processor list,
 * switched by clicking. The constructor creates a total counter and one counter per logical
 * processor, counted through WMI. Load starts a one-second timer, and each tick refreshes
 * whichever view the parity of check selects. A click flips that parity, swaps the visible text
 * block, restarts the timer and refreshes the new view at once. Unload stops the timer.
 */
using Newgen.Base;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using iFr;
using System.Management;
using System.Globalization;

namespace VELVIRIO
{
    /// <summary>
    /// Interaction logic for widgetControl.xaml
    /// </summary>
    public partial class WidgetControl : UserControl
    {
        public WidgetControl()
        {
            InitializeComponent();
            // Static, so the total counter and the per-core array are shared by every instance,
            // and each new instance replaces them.
            velvirio = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_Processor"))
            using (var processors = searcher.Get())
            foreach (ManagementObject mo in processors)
            {
                // Sums logical processors across all sockets, one counter instance each below.
                using (mo) count += int.Parse(mo["NumberOfLogicalProcessors"].ToString());
            }
            pc = new PerformanceCounter[count];
            for (int i = 0; i < count; i++)
            {
                // Instance names are the indices as strings; with count 8 they run from "0" to
                // "7".
                pc[i] = new PerformanceCounter("Processor", "% Processor Time", i.ToString());
            }
        }

        Random random;
        DispatcherTimer timer;
        static PerformanceCounter velvirio;
        int count;
        /// <summary>
        /// Odd selects the total view and even the per-core list; starting at 1 shows the total
        /// first.
        /// </summary>
        int check = 1;
        static PerformanceCounter[] pc;

        public void Load()
        {
            // Affects number formatting and resource lookup for everything later running on this
            // thread.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(E.Language);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(E.Language);

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += TimerTick;
            timer.Start();
            random = new Random(Environment.TickCount);

            // The first reading is discarded and a second is taken 100 ms later; the sleep blocks
            // the calling thread for that time.
            velvirio.NextValue();
            Thread.Sleep(100);
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 12.5
            // shows as "12%".
            CPUtext.Text = Convert.ToInt32(velvirio.NextValue()) + "%";
        }

        void TimerTick(object sender, EventArgs e)
        {
            // A tick fills only the view that is visible; the hidden one keeps its last text.
            if (check % 2 == 0)
            {
                string all = "";
                // Each line reads like "Core 0:\t12% \n", in index order.
                for (int i = 0; i < count; i++) all += ("Core " + i + ":\t" + Convert.ToInt32(pc[i].NextValue()) + "% \n");
                Total.Text = all;
            }
            if (check % 2 == 1)
            {
                velvirio.NextValue();
                Thread.Sleep(100);
                CPUtext.Text = Convert.ToInt32(velvirio.NextValue()) + "%";
            }
        }

        public void Unload()
        {
            // Load starts a new timer when the widget is shown again.
            if (timer != null) timer.Stop();
        }

        private void UserControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            check++;
            // After the increment, even means the per-core list is now shown.
            if (check % 2 == 0)
            {
                Total.Visibility = Visibility.Visible;
                CPUtext.Visibility = Visibility.Hidden;

                Helper.Animate(Total, OpacityProperty, 250, 1d);
                Helper.Animate(CPUtext, OpacityProperty, 250, 0d);

                string all = "";
                // The old timer is stopped before being replaced; otherwise it would keep ticking
                // alongside the new one, doubling the updates.
                if (timer != null) timer.Stop();
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += TimerTick;
                timer.Start();
                random = new Random(Environment.TickCount);

                // Immediate refresh so the list isn't blank until the next tick; like the total,
                // each counter reads 0 at its first sample, so all are sampled once before.
                for (int i = 0; i < count; i++) pc[i].NextValue();
                Thread.Sleep(100);
                for (int i = 0; i < count; i++) all += ("Core " + i + ":\t" + Convert.ToInt32(pc[i].NextValue()) + "% \n");
                Total.Text = all;
            }
            // Odd returns to the total view, refreshed at once with the same two-sample reading as
            // Load.
            if (check % 2 == 1)
            {
                Total.Visibility = Visibility.Hidden;
                CPUtext.Visibility = Visibility.Visible;

                Helper.Animate(Total, OpacityProperty, 250, 0d);
                Helper.Animate(CPUtext, OpacityProperty, 250, 1d);

                if (timer != null) timer.Stop();
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += TimerTick;
                timer.Start();
                random = new Random(Environment.TickCount);
                velvirio.NextValue();
                Thread.Sleep(100);
                CPUtext.Text = Convert.ToInt32(velvirio.NextValue()) + "%";

            }
        }
    }
}
