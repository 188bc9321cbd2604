/*
 * Slides between the prebuilt-check list and the options panel whenever
 * ConfiguratorVM.ShowPrebuiltEdit changes. The panel being shown starts one GdWindow width off to
 * the side and becomes visible. The panel being hidden is collapsed once its 0.25 s animation
 * completes. Changes to DataContext move the PropertyChanged subscription from the old view model
 * to the new one. The list's add button starts a new prebuilt check from the row it belongs to.
 */
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_Prebuilt : UserControl
    {
        public UC_Prebuilt()
        {
            InitializeComponent();
            DataContextChanged += UC_Prebuilt_DataContextChanged;
        }

        private void UC_Prebuilt_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old view model stops it from still starting animations on this
            // control.
            if (e.OldValue is ConfiguratorVM vml) vml.PropertyChanged -= CfNew_PropertyChanged;
            if (e.NewValue is ConfiguratorVM vme) vme.PropertyChanged += CfNew_PropertyChanged;
        }

        private void CfNew_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ConfiguratorVM.ShowPrebuiltEdit))
                return;
            // The property is read from the current DataContext rather than from the sender.
            if (!(DataContext is ConfiguratorVM vm))
                return;

            // From is not set, so each slide starts at the current X. With a width of 800, showing
            // the editor moves the options from 800 to 0 and the list from 0 to -800. Hiding it
            // reverses this, and the list returns from -800 to 0.
            DoubleAnimation xaOptions = new DoubleAnimation()
            {
                To = vm.ShowPrebuiltEdit ? 0 : GdWindow.ActualWidth,
                Duration = TimeSpan.FromSeconds(0.25),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut },
            };
            DoubleAnimation xaMainList = new DoubleAnimation()
            {
                To = vm.ShowPrebuiltEdit ? GdWindow.ActualWidth * -1 : 0,
                Duration = TimeSpan.FromSeconds(0.25),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut },
            };

            // The casts require both panels to have a TranslateTransform as their RenderTransform.
            // Any other transform throws InvalidCastException.
            if (vm.ShowPrebuiltEdit)
            {
                ((TranslateTransform)CtrlPrebuiltOptions.RenderTransform).X = GdWindow.ActualWidth;
                CtrlPrebuiltOptions.Visibility = Visibility.Visible;
                // Completed is attached only to the outgoing panel's animation. The animation is
                // new on each change, so handlers do not pile up.
                xaMainList.Completed += AnimationMainList_Completed;
            }
            else
            {
                ((TranslateTransform)CcMainLlist.RenderTransform).X = GdWindow.ActualWidth * -1;
                CcMainLlist.Visibility = Visibility.Visible;
                xaOptions.Completed += AnimationOptions_Completed;
            }

            CtrlPrebuiltOptions.RenderTransform.BeginAnimation(TranslateTransform.XProperty, xaOptions);
            CcMainLlist.RenderTransform.BeginAnimation(TranslateTransform.XProperty, xaMainList);
        }

        private void AnimationOptions_Completed(object sender, EventArgs e)
        {
            CtrlPrebuiltOptions.Visibility = Visibility.Collapsed;
        }

        private void AnimationMainList_Completed(object sender, EventArgs e)
        {
            CcMainLlist.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The button's DataContext is its list row. The click does nothing unless the control, the
        /// sender and the row are all of the expected types.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vmc))
                return;
            if (!(sender is Button b))
                return;
            if (!(b.DataContext is PrebuiltCheckVM pr))
                return;
            vmc.NewPrebuilt(pr);
        }
    }
}
