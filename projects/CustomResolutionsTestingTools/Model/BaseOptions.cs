using CustomResolutionsTypes;

namespace CustomResolutionsTestingTools.Model
{
    /// <summary>
    /// Test instrument settings handed to the plug-in's Init.
    /// </summary>
    public class BaseOptions : IBaseOptions
    {
        public double MinMovement { get; set; }
        public double PointValue { get; set; }
    }
}
