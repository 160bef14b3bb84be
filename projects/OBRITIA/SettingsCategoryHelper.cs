namespace OBRITIA
{
    /// <summary>A category choice kept between runs ("name;category;selected;deleted;path", SettingsCategory.GetSettingsByFormat).</summary>
    public class SettingsCategoryHelper
    {
        public SettingsCategoryHelper(string name, uint typeCategory, bool? isSelected, bool isDeleted, string path)
        {
            Name = name;
            TypeCategory = typeCategory;
            IsSelected = isSelected;
            IsDeleted = isDeleted;
            Path = path;
        }

        public string Name { get; set; }
        public uint TypeCategory { get; set; }
        public bool? IsSelected { get; set; }
        public bool IsDeleted { get; set; }
        public string Path { get; set; }

        public bool Compare(ISettingsCategory category)
        {
            return category != null && (uint)category.TypeCategory == TypeCategory && category.Name == Name;
        }
    }
}
