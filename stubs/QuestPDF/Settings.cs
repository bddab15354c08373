// Replacement for the QuestPDF library (not served by the package registry here): only the members
// that Welnovel calls, with the layout and the PDF writing handed to MigraDocCore.Rendering.
namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>
        /// Documents are refused until a licence type is set.
        /// </summary>
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community,
        Professional,
        Enterprise
    }

    public class TextStyle
    {
        internal float? Size { get; private set; }

        public TextStyle FontSize(float value)
        {
            Size = value;
            return this;
        }
    }
}

namespace QuestPDF.Helpers
{
    public class PageSize
    {
        public float Width { get; }
        public float Height { get; }

        public PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    public static class PageSizes
    {
        /// <summary>
        /// 210 x 297 mm in points.
        /// </summary>
        public static readonly PageSize A4 = new PageSize(595.28f, 841.89f);
    }
}
