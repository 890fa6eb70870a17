/*
 * Builds a demo window around one ImageButton. Four solid 120 by 120 pictures, each labelled with
 * a state name, fill an ImageList in the order the four ImageIndex properties point to. The button
 * gets an elliptical region, and a check box and a label beside it drive Enabled and count clicks
 * before Application.Run shows the form.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ImageControls;

namespace Example
{
    /// <summary>
    /// One form with one round, pulsing ImageButton whose four state pictures are drawn in code.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ImageList images = new ImageList();
            images.ImageSize = new Size(120, 120);
            // Added as indexes 0 to 3, which the ImageIndex assignments below rely on.
            images.Images.Add(Picture(Color.SteelBlue, "Normal"));
            images.Images.Add(Picture(Color.DeepSkyBlue, "Hover"));
            images.Images.Add(Picture(Color.Navy, "Pressed"));
            images.Images.Add(Picture(Color.Gray, "Disabled"));

            ImageButton button = new ImageButton();
            button.Location = new Point(20, 20);
            button.ImageList = images;
            button.ImageIndexNormal = 0;
            button.ImageIndexHover = 1;
            button.ImageIndexPressed = 2;
            button.ImageIndexDisabled = 3;
            button.AutoSize = true;
            button.StopPulsingAfterClick = true;
            button.Pulse = true;
            // The ellipse takes ClientRectangle as it stands after AutoSize, so the region matches
            // the fitted size only while this comes after setting AutoSize.
            GraphicsPath ellipse = new GraphicsPath();
            ellipse.AddEllipse(button.ClientRectangle);
            button.SetRegion(ellipse);

            CheckBox enabled = new CheckBox();
            enabled.Text = "Enabled";
            enabled.Checked = true;
            enabled.Location = new Point(160, 20);
            enabled.CheckedChanged += delegate { button.Enabled = enabled.Checked; };

            Label clicks = new Label();
            clicks.Text = "Clicks: 0";
            clicks.Location = new Point(160, 50);
            int count = 0;
            // count lives in the closure, so every click raises it and rewrites the label, e.g.
            // the third click shows "Clicks: 3".
            button.Click += delegate { clicks.Text = "Clicks: " + (++count); };

            Form form = new Form();
            form.Text = "ImageButton";
            form.ClientSize = new Size(280, 160);
            form.Controls.Add(button);
            form.Controls.Add(enabled);
            form.Controls.Add(clicks);
            Application.Run(form);
        }

        static Bitmap Picture(Color color, string text)
        {
            Bitmap bitmap = new Bitmap(120, 120);
            // The Graphics is disposed before the bitmap is returned, and the bitmap goes into the
            // ImageList.
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
                g.DrawString(text, SystemFonts.DefaultFont, Brushes.White, 30, 52);
            }
            return bitmap;
        }
    }
}
