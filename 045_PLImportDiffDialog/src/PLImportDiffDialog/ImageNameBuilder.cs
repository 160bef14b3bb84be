/*
 * Builds relative image paths that carry the view model's scale value; for example, the name
 * "next" with ScaleX 2 gives "Images/next-2.png".
 */
namespace PLImportDiffDialog
{
    internal class ImageNameBuilder
    {
        private DifferenceViewModel model;
        private ImageNameBuilder() { }

        public ImageNameBuilder(DifferenceViewModel _model)
        {
            model = _model;
        }

        public string this[string sPictureName]
        {
            get
            {
                return @"Images/" + sPictureName + @"-" + model.ScaleX.ToString() + @".png";
            }
        }
    }
}
