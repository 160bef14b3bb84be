// Stand-in for the Extended WPF Toolkit's UpDownBase<T>: a text box with up/down buttons editing a typed Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, (d, v) => ((UpDownBase<T>)d).CoerceValue((T)v)));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(UpDownBase<T>),
            new PropertyMetadata(string.Empty, (d, e) => ((UpDownBase<T>)d).ShowValue()));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private readonly TextBox m_text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        protected UpDownBase()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 6, Focusable = false };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 6, Focusable = false };
            up.Click += (s, e) => Value = CoerceValue(Step(Value, true));
            down.Click += (s, e) => Value = CoerceValue(Step(Value, false));
            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(m_text);
            Content = panel;
            m_text.LostFocus += (s, e) => CommitText();
            m_text.KeyDown += (s, e) => { if (e.Key == Key.Enter) CommitText(); };
            ShowValue();
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract T Step(T value, bool up);
        protected abstract T Parse(string text);
        protected abstract string Show(T value);
        protected virtual T CoerceValue(T value) { return value; }

        protected void ShowValue()
        {
            m_text.Text = Show(Value);
        }

        private void CommitText()
        {
            try { Value = CoerceValue(Parse(m_text.Text)); }
            catch (FormatException) { }
            catch (OverflowException) { }
            ShowValue();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UpDownBase<T>)d;
            control.ShowValue();
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
