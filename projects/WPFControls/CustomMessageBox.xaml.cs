using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace WPFControls
{
    /// <summary>
    /// Message box of the platform: buttons and check boxes by CustomMessageBoxButtons, the pressed button combined
    /// with the checked box gives the result (Yes + "all" = YesAll, OK + "don't ask" = OKNotAsk...).
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        private static readonly Dictionary<CustomMessageBoxButtons, CustomMessageBoxContent[]> s_contents = new Dictionary<CustomMessageBoxButtons, CustomMessageBoxContent[]>
        {
            { CustomMessageBoxButtons.OK, new[] { CustomMessageBoxContent.BtnOK } },
            { CustomMessageBoxButtons.OKNotAsk, new[] { CustomMessageBoxContent.BtnOK, CustomMessageBoxContent.ChkNotAsk } },
            { CustomMessageBoxButtons.Cancel, new[] { CustomMessageBoxContent.BtnCancel } },
            { CustomMessageBoxButtons.Yes, new[] { CustomMessageBoxContent.BtnYes } },
            { CustomMessageBoxButtons.YesType, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.ChkAllType } },
            { CustomMessageBoxButtons.YesAll, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.ChkAll } },
            { CustomMessageBoxButtons.No, new[] { CustomMessageBoxContent.BtnNo } },
            { CustomMessageBoxButtons.NoType, new[] { CustomMessageBoxContent.BtnNo, CustomMessageBoxContent.ChkAllType } },
            { CustomMessageBoxButtons.NoAll, new[] { CustomMessageBoxContent.BtnNo, CustomMessageBoxContent.ChkAll } },
            { CustomMessageBoxButtons.OKCancel, new[] { CustomMessageBoxContent.BtnOK, CustomMessageBoxContent.BtnCancel } },
            { CustomMessageBoxButtons.OKCancelNotAsk, new[] { CustomMessageBoxContent.BtnOK, CustomMessageBoxContent.BtnCancel, CustomMessageBoxContent.ChkNotAsk } },
            { CustomMessageBoxButtons.YesNo, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.BtnNo } },
            { CustomMessageBoxButtons.YesNoCancel, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.BtnNo, CustomMessageBoxContent.BtnCancel } },
            { CustomMessageBoxButtons.All, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.BtnNo, CustomMessageBoxContent.BtnCancel, CustomMessageBoxContent.ChkAllType, CustomMessageBoxContent.ChkAll } },
            { CustomMessageBoxButtons.AllNoTypes, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.BtnNo, CustomMessageBoxContent.BtnCancel, CustomMessageBoxContent.ChkAll } },
            { CustomMessageBoxButtons.YesNoNotAsk, new[] { CustomMessageBoxContent.BtnYes, CustomMessageBoxContent.BtnNo, CustomMessageBoxContent.ChkNotAsk } },
            { CustomMessageBoxButtons.RetryAbort, new[] { CustomMessageBoxContent.BtnRetry, CustomMessageBoxContent.BtnAbort } },
            { CustomMessageBoxButtons.ApplyCancel, new[] { CustomMessageBoxContent.BtnApply, CustomMessageBoxContent.BtnCancel } },
            { CustomMessageBoxButtons.ApplyCancelNotAsk, new[] { CustomMessageBoxContent.BtnApply, CustomMessageBoxContent.BtnCancel, CustomMessageBoxContent.ChkNotAsk } },
            { CustomMessageBoxButtons.RetryAbortIgnore, new[] { CustomMessageBoxContent.BtnRetry, CustomMessageBoxContent.BtnAbort, CustomMessageBoxContent.BtnIgnore } },
            { CustomMessageBoxButtons.RetryCancel, new[] { CustomMessageBoxContent.BtnRetry, CustomMessageBoxContent.BtnCancel } },
        };

        private readonly Dictionary<CustomMessageBoxContent, Control> m_controls;
        private CustomMessageBoxResult m_result = CustomMessageBoxResult.None;
        private bool m_isAnswered;

        private CustomMessageBox()
        {
            InitializeComponent();
            m_controls = new Dictionary<CustomMessageBoxContent, Control>
            {
                { CustomMessageBoxContent.BtnOK, BtnOK },
                { CustomMessageBoxContent.BtnApply, BtnApply },
                { CustomMessageBoxContent.BtnYes, BtnYes },
                { CustomMessageBoxContent.BtnRetry, BtnRetry },
                { CustomMessageBoxContent.BtnAbort, BtnAbort },
                { CustomMessageBoxContent.BtnNo, BtnNo },
                { CustomMessageBoxContent.BtnCancel, BtnCancel },
                { CustomMessageBoxContent.BtnIgnore, BtnIgnore },
                { CustomMessageBoxContent.ChkAllType, ChkAllType },
                { CustomMessageBoxContent.ChkAll, ChkAll },
                { CustomMessageBoxContent.ChkNotAsk, ChkNotAsk },
            };
        }

        public static CustomMessageBoxResult Show(string text, string title, CustomMessageBoxButtons buttons, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return Show(text, title, buttons, image, defaultResult, (Window)null);
        }

        public static CustomMessageBoxResult Show(string text, string title, CustomMessageBoxButtons buttons, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult, Window owner)
        {
            return Show(text, title, buttons, image, defaultResult, owner, 0, 0, false);
        }

        /// <param name="width">maximal width of the box, 0 - by content</param>
        /// <param name="height">maximal height of the box, 0 - by content</param>
        /// <param name="topmost">keep the box above all windows</param>
        public static CustomMessageBoxResult Show(string text, string title, CustomMessageBoxButtons buttons, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult,
            Window owner, double width, double height, bool topmost)
        {
            return Show(text, title, buttons, image, defaultResult, owner, 0, CustomMessageBoxCustomViewPosition.None, null, width, height, topmost);
        }

        /// <param name="parent">native owner window (HWND) when there is no WPF owner</param>
        /// <param name="viewPosition">where the custom view is shown</param>
        /// <param name="customView">custom content (a control) shown with the text</param>
        public static CustomMessageBoxResult Show(string text, string title, CustomMessageBoxButtons buttons, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult,
            Window owner, long parent, CustomMessageBoxCustomViewPosition viewPosition, object customView, double width, double height, bool topmost)
        {
            var box = new CustomMessageBox();
            box.Title = title ?? string.Empty;
            box.TxtMessage.Text = text ?? string.Empty;
            box.TxtMessage.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            box.Topmost = topmost;
            if (width > 0)
                box.MaxWidth = Math.Max(width, box.MinWidth);
            if (height > 0)
                box.MaxHeight = Math.Max(height, box.MinHeight);

            box.SetImage(image);
            box.SetButtons(buttons, defaultResult);
            box.SetCustomView(viewPosition, customView);

            if (owner != null)
                box.Owner = owner;
            else if (parent != 0)
                new WindowInteropHelper(box).Owner = new IntPtr(parent);
            else
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            box.ShowDialog();
            return box.m_result;
        }

        private void SetImage(CustomMessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case CustomMessageBoxImage.Information: icon = SystemIcons.Information; break;
                case CustomMessageBoxImage.Warning: icon = SystemIcons.Warning; break;
                case CustomMessageBoxImage.Exclamation: icon = SystemIcons.Exclamation; break;
                case CustomMessageBoxImage.Error: icon = SystemIcons.Error; break;
                case CustomMessageBoxImage.Question: icon = SystemIcons.Question; break;
                default: return;
            }
            ImgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            ImgIcon.Visibility = Visibility.Visible;
        }

        private void SetButtons(CustomMessageBoxButtons buttons, CustomMessageBoxResult defaultResult)
        {
            CustomMessageBoxContent[] contents;
            if (!s_contents.TryGetValue(buttons, out contents))
                contents = s_contents[CustomMessageBoxButtons.OK];
            foreach (CustomMessageBoxContent content in contents)
                m_controls[content].Visibility = Visibility.Visible;

            BtnCancel.IsCancel = BtnCancel.Visibility == Visibility.Visible;

            var defaultButton = m_controls[ButtonOf(defaultResult)] as Button;
            if (defaultButton == null || defaultButton.Visibility != Visibility.Visible)
                defaultButton = contents.Select(c => m_controls[c]).OfType<Button>().First();
            defaultButton.IsDefault = true;
            Loaded += (s, e) => defaultButton.Focus();
        }

        private void SetCustomView(CustomMessageBoxCustomViewPosition viewPosition, object customView)
        {
            ContentControl place;
            switch (viewPosition)
            {
                case CustomMessageBoxCustomViewPosition.Top: place = TopView; break;
                case CustomMessageBoxCustomViewPosition.TopInScroll: place = TopInScrollView; break;
                case CustomMessageBoxCustomViewPosition.BottomInScroll: place = BottomInScrollView; break;
                case CustomMessageBoxCustomViewPosition.Bottom: place = BottomView; break;
                case CustomMessageBoxCustomViewPosition.StretchOnly:
                    place = StretchView;
                    Body.Visibility = Visibility.Collapsed;
                    break;
                default: return;
            }
            if (customView == null)
                return;
            place.Content = customView;
            place.Visibility = Visibility.Visible;
        }

        private static CustomMessageBoxContent ButtonOf(CustomMessageBoxResult result)
        {
            switch (result)
            {
                case CustomMessageBoxResult.Apply:
                case CustomMessageBoxResult.ApplyNotAsk:
                    return CustomMessageBoxContent.BtnApply;
                case CustomMessageBoxResult.Cancel: return CustomMessageBoxContent.BtnCancel;
                case CustomMessageBoxResult.Yes:
                case CustomMessageBoxResult.YesType:
                case CustomMessageBoxResult.YesAll:
                case CustomMessageBoxResult.YesNotAsk:
                    return CustomMessageBoxContent.BtnYes;
                case CustomMessageBoxResult.No:
                case CustomMessageBoxResult.NoType:
                case CustomMessageBoxResult.NoAll:
                case CustomMessageBoxResult.NoNotAsk:
                    return CustomMessageBoxContent.BtnNo;
                case CustomMessageBoxResult.Retry: return CustomMessageBoxContent.BtnRetry;
                case CustomMessageBoxResult.Abort: return CustomMessageBoxContent.BtnAbort;
                case CustomMessageBoxResult.Ignore: return CustomMessageBoxContent.BtnIgnore;
                default: return CustomMessageBoxContent.BtnOK;
            }
        }

        /// <summary>Result of the pressed button with the state of the check boxes.</summary>
        private CustomMessageBoxResult ResultOf(Button button)
        {
            bool all = ChkAll.IsChecked == true;
            bool allType = ChkAllType.IsChecked == true;
            bool notAsk = ChkNotAsk.IsChecked == true;

            if (button == BtnOK)
                return notAsk ? CustomMessageBoxResult.OKNotAsk : CustomMessageBoxResult.OK;
            if (button == BtnApply)
                return notAsk ? CustomMessageBoxResult.ApplyNotAsk : CustomMessageBoxResult.Apply;
            if (button == BtnYes)
                return all ? CustomMessageBoxResult.YesAll : allType ? CustomMessageBoxResult.YesType : notAsk ? CustomMessageBoxResult.YesNotAsk : CustomMessageBoxResult.Yes;
            if (button == BtnNo)
                return all ? CustomMessageBoxResult.NoAll : allType ? CustomMessageBoxResult.NoType : notAsk ? CustomMessageBoxResult.NoNotAsk : CustomMessageBoxResult.No;
            if (button == BtnRetry)
                return CustomMessageBoxResult.Retry;
            if (button == BtnAbort)
                return CustomMessageBoxResult.Abort;
            if (button == BtnIgnore)
                return CustomMessageBoxResult.Ignore;
            return CustomMessageBoxResult.Cancel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            m_result = ResultOf((Button)sender);
            m_isAnswered = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // closed by the caption button or Esc: Cancel when the box offers it
            if (!m_isAnswered)
                m_result = BtnCancel.Visibility == Visibility.Visible ? CustomMessageBoxResult.Cancel : CustomMessageBoxResult.None;
        }
    }
}
