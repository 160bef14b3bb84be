using System.Windows;

namespace BeldeRia.TPO.CAS.View
{
    /// <summary>Chooses one of the saved CAS schemes (CASVM.CASLoadCommand); Remove deletes the chosen scheme's file.</summary>
    public partial class CASSettingsView : Window
    {
        public static readonly DependencyProperty SettingsSelectedIndexProperty =
            DependencyProperty.Register("SettingsSelectedIndex", typeof(int), typeof(CASSettingsView), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int SettingsSelectedIndex
        {
            get { return (int)GetValue(SettingsSelectedIndexProperty); }
            set { SetValue(SettingsSelectedIndexProperty, value); }
        }

        /// <summary>The list opens on the scheme in use.</summary>
        public bool IsSelectedLoadedSettings { get; set; }

        public CASSettingsView()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                if (IsSelectedLoadedSettings && SettingsSelectedIndex >= 0)
                    SchemesList.ScrollIntoView(SchemesList.SelectedItem);
            };
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsSelectedIndex >= 0)
                DialogResult = true;
        }
    }
}
