namespace ALVARIO.Reader.Client
{
    using System.Drawing;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// ReaderDialogContent.
    /// </summary>
    internal class ReaderDialogContent
    {
        /// <summary>
        /// Gets or sets the Icon.
        /// </summary>
        public Icon Icon { get; set; }

        /// <summary>
        /// Gets or sets the Caption.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the Subtitle.
        /// </summary>
        public string Subtitle { get; set; }

        /// <summary>
        /// Gets or sets the Resources.
        /// </summary>
        public ReaderDialogResources Resources { get; set; }
    }
}
