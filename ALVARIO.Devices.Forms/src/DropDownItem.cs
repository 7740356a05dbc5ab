/*
 * Holds a selectable entry's identifier, display text, description and image, set one by one or
 * through the four-argument constructor.
 */
using System;
using System.Drawing;

namespace ALVARIO.Devices.Forms
{
    internal sealed class DropDownItem
    {
        public string ID { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public Image Image { get; set; }

        public DropDownItem()
        {
        }

        public DropDownItem(String id, String text, String description, Image image)
        {
            this.ID = id;
            this.Text = text;
            this.Description = description;
            this.Image = image;
        }

        public override String ToString()
        {
            // Returns just Text, so anything that shows the item by its string form shows that
            // text.
            return this.Text;
        }
    }
}
