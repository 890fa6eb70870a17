/*
 * A Windows Forms designer for ImageButton that hides these inherited properties from the
 * PropertyGrid, since the control draws only its ImageList images.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections;

namespace ImageControls
{
    public class ButtonDesigner : ControlDesigner
    {

        public ButtonDesigner()
        { }

        /// <summary>
        /// Runs after the base designer has collected the properties and removes entries by name.
        /// </summary>
        protected override void PostFilterProperties(IDictionary Properties)
        {
            // Remove unwanted properties from the PropertyGrid window
            Properties.Remove("AllowDrop");
            Properties.Remove("BackgroundImage");
            Properties.Remove("ContextMenu");
            Properties.Remove("FlatStyle");
            Properties.Remove("Image");
            Properties.Remove("ImageAlign");
            Properties.Remove("ImageIndex");
            Properties.Remove("TextAlign");
        }
    }
}
