/*
 * Exercises ImageButton on a shown form through a subclass that exposes its timer, its gamma
 * fields and its protected handlers. Each test gets a fresh form and button whose four state
 * pictures are plain colours. The drawn state is found by rendering the control and matching its
 * centre pixel back to one of those colours. The tests cover the state pictures, the pulse timer
 * and its gamma steps, what stops pulsing, partial painting, use before showing, AutoSize, regions
 * and design-time behaviour.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ImageControls;
using Xunit;

// WinForms under Mono wants one UI thread: no two tests touch controls at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageControls.Tests
{
    /// <summary>
    /// Reaches the protected handlers and pulse fields of ImageButton.
    /// </summary>
    public class TestableImageButton : ImageButton
    {
        /// <summary>
        /// Exposes the inherited timer field; the designer test expects it to stay null after Pulse
        /// is set at design time.
        /// </summary>
        public Timer PulseTimer { get { return timer; } }
        public float Gamma { get { return gamma; } set { gamma = value; } }
        public float GammaShift { get { return gammaShift; } set { gammaShift = value; } }
        public void RaiseMouseEnter() { OnMouseEnter(EventArgs.Empty); }
        public void RaiseMouseLeave() { OnMouseLeave(EventArgs.Empty); }
        public void RaiseLeftMouseDown() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); }
        /// <summary>
        /// Calls the tick handler directly, so tests step the pulse without waiting for the timer
        /// interval.
        /// </summary>
        public void Tick() { TimerOnTick(timer, EventArgs.Empty); }
        public void PaintWith(PaintEventArgs pea) { OnPaint(pea); }
    }

    public class ImageButtonTests : IDisposable
    {
        /// <summary>
        /// Indexes into StateColors and into the ImageList, which are filled in the same order.
        /// </summary>
        const int Normal = 0, Hover = 1, Pressed = 2, Disabled = 3;
        // One picture a state, in ImageList order; each channel is half bright so gamma moves it.
        static readonly Color[] StateColors =
        {
            Color.FromArgb(128, 0, 0), Color.FromArgb(0, 128, 0), Color.FromArgb(0, 0, 128), Color.FromArgb(128, 128, 128)
        };

        readonly Form form = new Form();
        readonly TestableImageButton button = new TestableImageButton();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with a fresh 60 by 40
        /// button on a black background. Dispose then disposes the form together with the button it
        /// holds.
        /// </summary>
        public ImageButtonTests()
        {
            ImageList images = new ImageList();
            images.ImageSize = new Size(60, 40);
            foreach (Color color in StateColors)
            {
                Bitmap picture = new Bitmap(60, 40);
                using (Graphics g = Graphics.FromImage(picture))
                    g.Clear(color);
                images.Images.Add(picture);
            }
            button.ImageList = images;
            button.ImageIndexNormal = Normal;
            button.ImageIndexHover = Hover;
            button.ImageIndexPressed = Pressed;
            button.ImageIndexDisabled = Disabled;
            button.BackColor = Color.Black;
            button.Size = new Size(60, 40);
            form.Controls.Add(button);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Renders the whole control into a bitmap of its size and samples the middle pixel, which
        /// is (30, 20) for the 60 by 40 button.
        /// </summary>
        Color DrawnCentre()
        {
            using (Bitmap bitmap = new Bitmap(button.Width, button.Height))
            {
                button.DrawToBitmap(bitmap, new Rectangle(0, 0, button.Width, button.Height));
                return bitmap.GetPixel(button.Width / 2, button.Height / 2);
            }
        }

        // The state whose picture is drawn, at 75% alpha over black; -1 for none.
        static int StateOf(Color drawn)
        {
            // Expected channels are three quarters of each colour, so Normal's red 128 becomes 96;
            // a drawn (96, 0, 0) differs by 0 and matches. The summed difference must stay under
            // 30, and FindIndex returns -1 when no colour is that close.
            return Array.FindIndex(StateColors, c =>
                Math.Abs(c.R * 3 / 4 - drawn.R) + Math.Abs(c.G * 3 / 4 - drawn.G) + Math.Abs(c.B * 3 / 4 - drawn.B) < 30);
        }

        int DrawnState()
        {
            return StateOf(DrawnCentre());
        }

        [Fact]
        public void DrawsThePictureOfEachState()
        {
            Assert.Equal(Normal, DrawnState());
            button.RaiseMouseEnter();
            Assert.Equal(Hover, DrawnState());
            button.RaiseLeftMouseDown();
            Assert.Equal(Pressed, DrawnState());
            // After a real click the state depends on where the actual mouse pointer is, which the
            // test cannot fix, so it reads the pointer position and accepts either Hover or
            // Normal.
            button.PerformClick();
            bool pointerInside = button.ClientRectangle.Contains(button.PointToClient(Control.MousePosition));
            Assert.Equal(pointerInside ? Hover : Normal, DrawnState());
            button.RaiseMouseLeave();
            Assert.Equal(Normal, DrawnState());
            button.Enabled = false;
            Assert.Equal(Disabled, DrawnState());
        }

        [Fact]
        public void PulseStartsTheTimerAndTicksChangeTheDrawnBrightness()
        {
            // Red of the Normal picture drawn without pulse; a tick must change it and turning
            // Pulse off must restore it.
            int plain = DrawnCentre().R;
            button.Pulse = true;
            Assert.True(button.PulseTimer.Enabled);
            Assert.Equal(70, button.PulseTimer.Interval);
            button.Tick();
            Assert.NotEqual(plain, DrawnCentre().R);
            button.Pulse = false;
            Assert.False(button.PulseTimer.Enabled);
            Assert.Equal(plain, DrawnCentre().R);
        }

        [Fact]
        public void TickHalvesItsStepNearALimitAndTurnsAtALimit()
        {
            // Traced from the asserts: Gamma starts at 1.8 and the first tick moves only 0.1 to
            // 1.7. From 1.2 a full step of -0.2 reaches 1.0. From 0.8 the tick moves 0.1 to 0.7,
            // and GammaShift has turned to +0.2.
            button.Pulse = true;
            Assert.Equal(1.8f, button.Gamma);
            button.Tick();
            Assert.Equal(1.7f, button.Gamma, 4);
            button.Gamma = 1.2f;
            button.Tick();
            Assert.Equal(1.0f, button.Gamma, 4);
            Assert.Equal(-0.2f, button.GammaShift);
            button.Gamma = 0.8f;
            button.Tick();
            Assert.Equal(0.7f, button.Gamma, 4);
            Assert.Equal(0.2f, button.GammaShift);
        }

        [Fact]
        public void ClickWithStopPulsingAfterClickDisablingAndDisposingStopThePulse()
        {
            button.StopPulsingAfterClick = true;
            button.Pulse = true;
            button.PerformClick();
            Assert.False(button.Pulse);
            Assert.False(button.PulseTimer.Enabled);

            button.Pulse = true;
            // The timer is held in a local so that the same object can be checked after the button
            // is disabled.
            Timer timer = button.PulseTimer;
            button.Enabled = false;
            Assert.False(button.Pulse);
            Assert.False(timer.Enabled);

            button.Enabled = true;
            button.Pulse = true;
            timer = button.PulseTimer;
            // The check uses the timer captured beforehand, since the button is not used again
            // after disposal.
            button.Dispose();
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void PartialRepaintDrawsThePictureInsideItsClip()
        {
            // The clip covers the lower right quarter, from (30, 20) to (60, 40), and the sampled
            // point (45, 30) is its centre.
            Rectangle clip = new Rectangle(30, 20, 30, 20);
            using (Bitmap bitmap = new Bitmap(60, 40))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.SetClip(clip);
                button.PaintWith(new PaintEventArgs(g, clip));
                Assert.Equal(Normal, StateOf(bitmap.GetPixel(45, 30)));
            }
        }

        [Fact]
        public void PulseAndEnabledWorkBeforeTheButtonIsShown()
        {
            // This button is never added to a form, so it checks that Pulse, Tick and Enabled work
            // on a control that is not shown.
            using (TestableImageButton unshown = new TestableImageButton())
            {
                unshown.Pulse = true;
                unshown.Tick();
                unshown.Pulse = false;
                Assert.False(unshown.PulseTimer.Enabled);

                unshown.Pulse = true;
                Timer timer = unshown.PulseTimer;
                unshown.Enabled = false;
                Assert.False(timer.Enabled);
            }
        }

        [Fact]
        public void AutoSizeFitsTheClientSizeToTheNormalPicture()
        {
            // The picture size changes first, so AutoSize must fit the new 30 by 20 rather than
            // the 60 by 40 the button was given.
            button.ImageList.ImageSize = new Size(30, 20);
            button.AutoSize = true;
            Assert.Equal(new Size(30, 20), button.ClientSize);
        }

        [Fact]
        public void SetRegionShapesTheButton()
        {
            GraphicsPath ellipse = new GraphicsPath();
            ellipse.AddEllipse(0, 0, 60, 40);
            button.SetRegion(ellipse);
            // The centre (30, 20) lies inside the 60 by 40 ellipse, and the corner point (1, 1)
            // lies outside it.
            Assert.True(button.Region.IsVisible(30, 20));
            Assert.False(button.Region.IsVisible(1, 1));
        }

        [Fact]
        public void DesignerHidesIgnoredPropertiesAndKeepsTheTimerOff()
        {
            // A DesignSurface hosting a Form lets the component be created as the designer would
            // create it, with a ButtonDesigner attached.
            using (DesignSurface surface = new DesignSurface())
            {
                surface.BeginLoad(typeof(Form));
                IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                TestableImageButton designed = (TestableImageButton)host.CreateComponent(typeof(TestableImageButton));
                Assert.IsType<ButtonDesigner>(host.GetDesigner(designed));

                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(designed);
                foreach (string hidden in new[] { "AllowDrop", "BackgroundImage", "ContextMenu", "FlatStyle", "Image", "ImageAlign", "ImageIndex", "TextAlign" })
                    Assert.Null(properties[hidden]);
                foreach (string shown in new[] { "ImageIndexNormal", "ImageIndexHover", "ImageIndexPressed", "ImageIndexDisabled", "Pulse" })
                    Assert.NotNull(properties[shown]);

                // At design time, setting Pulse leaves the timer uncreated.
                designed.Pulse = true;
                Assert.Null(designed.PulseTimer);
            }
        }
    }
}
