/*
 * Draws a Button entirely from ImageList images, picking one index per visual state (normal,
 * pressed, hover, disabled). The mouse and enabled-change overrides update a private state field
 * and invalidate, and OnPaint turns that state into an image index. An optional pulse runs a
 * Windows Forms Timer whose ticks move a gamma value between shared static bounds. Each tick
 * writes that gamma into the ImageAttributes used for every draw. The constructor must build those
 * attributes before painting, StopPulsing or Dispose touch them. AutoSize fits the client area to
 * the normal image whenever it or an index changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;

namespace ImageControls
{
    [DescriptionAttribute("Image Button"), Designer(typeof(ButtonDesigner))]
    public class ImageButton : Button
    {
        #region "Member Variables"

        public enum ControlState
        {
            Normal,
            Pressed,
            Hover,
            Disabled
        }
        protected static int PulseInterval;  // interval for pulsing border

        protected static float PulseGammaMax;  // brightest the border will get
        protected static float PulseGammaMin;  // darkest the border will get
        protected static float PulseGammaShift;  // steps in which gamma moves between min and max

        /// <summary>
        /// When gamma is within this distance of either bound, TimerOnTick multiplies the step by
        /// PulseGammaShiftReduction, so the pulse slows near its brightest and darkest points.
        /// </summary>
        protected static float PulseGammaReductionThreshold;
        protected static float PulseGammaShiftReduction;
        /// <summary>
        /// Created lazily by StartPulsing and reused across later starts; StopPulsing only stops
        /// it.
        /// </summary>
        protected Timer timer;
        protected float gamma;  // the level of gamma
        /// <summary>
        /// Sign gives the direction: negative moves gamma toward PulseGammaMin, and it flips
        /// whenever a bound is reached or passed.
        /// </summary>
        protected float gammaShift;  // the current shift from Max/Min... shifts around until it hits a Max/Min value
        protected Rectangle rcLeft;  // Left region rect
        protected Rectangle rcRight;  // Right region rect
        /// <summary>
        /// Shared by every DrawImage call, so the pulse gamma and the alpha scaling from
        /// InitializeGraphics apply to whichever state image is shown.
        /// </summary>
        protected ImageAttributes iaDefault;
        protected ColorMatrix cmDefault;
        /// <summary>
        /// Selects which of the four image indexes OnPaint draws.
        /// </summary>
        private ControlState enmState = ControlState.Normal;
        /// <summary>
        /// Set by a left press (or a captured drag back inside), cleared on click or when a pressed
        /// drag leaves the client area.
        /// </summary>
        private bool bCanClick = false;
        private bool pulse;
        private bool stopPulsingAfterClick;
        protected bool autoSize = false;
        private int normalIndex;
        private int pressedIndex;
        private int hoverIndex;
        private int disabledIndex;
        private System.ComponentModel.Container components = null;

        #endregion

        #region "Ctor"
        public ImageButton()
        {
            InitializeComponent();
            // Must run here so iaDefault exists before the first paint, StopPulsing or Dispose.
            InitializeGraphics();
        }

        /// <summary>
        /// These values are shared by every ImageButton instance.
        /// </summary>
        static ImageButton()
        {
            PulseInterval = 70;
            PulseGammaMax = 1.8F;
            PulseGammaMin = .7F;
            PulseGammaShift = .2F;
            PulseGammaReductionThreshold = .2F;
            PulseGammaShiftReduction = .5F;
        }
        #endregion

        #region "Properties"

        [CategoryAttribute("Appearance"), DefaultValueAttribute("(none)"), DescriptionAttribute("The index in the ImageList to display for the normal state of the button.")]
        [EditorAttribute("System.Windows.Forms.Design.ImageIndexEditor, System.Design", typeof(UITypeEditor))]
        [TypeConverterAttribute(typeof(ImageIndexConverter))]
        public int ImageIndexNormal
        {
            get { return normalIndex; }
            set
            {
                normalIndex = value;
                // With AutoSize on, a new normal index can change the button's client size.
                AutoSizeButton();
                Invalidate();
            }
        }

        [CategoryAttribute("Appearance"), DefaultValueAttribute("(none)"), DescriptionAttribute("The index in the ImageList for the pressed state of the button.")]
        [EditorAttribute("System.Windows.Forms.Design.ImageIndexEditor, System.Design", typeof(UITypeEditor))]
        [TypeConverterAttribute(typeof(ImageIndexConverter))]
        public int ImageIndexPressed
        {
            get { return pressedIndex; }
            set
            {
                pressedIndex = value;
                AutoSizeButton();
            }
        }

        [CategoryAttribute("Appearance"), DefaultValueAttribute("(none)"), DescriptionAttribute("The index in the ImageList for the hover state of the button.")]
        [EditorAttribute("System.Windows.Forms.Design.ImageIndexEditor, System.Design", typeof(UITypeEditor))]
        [TypeConverterAttribute(typeof(ImageIndexConverter))]
        public int ImageIndexHover
        {
            get { return hoverIndex; }
            set
            {
                hoverIndex = value;
                AutoSizeButton();
            }
        }

        [CategoryAttribute("Appearance"), DefaultValueAttribute("(none)"), DescriptionAttribute("The index in the ImageList for the disabled state of the button.")]
        [EditorAttribute("System.Windows.Forms.Design.ImageIndexEditor, System.Design", typeof(UITypeEditor))]
        [TypeConverterAttribute(typeof(ImageIndexConverter))]
        public int ImageIndexDisabled
        {
            get { return disabledIndex; }
            set
            {
                disabledIndex = value;
                AutoSizeButton();
            }
        }

        [CategoryAttribute("Appearance"), DefaultValueAttribute(false), DescriptionAttribute("Determines whether the button pulses.")]
        public bool Pulse
        {
            get { return pulse; }
            set
            {
                // While the control is disabled the assignment is ignored, so Pulse keeps its
                // current value.
                if (Enabled)
                {
                    pulse = value;
                    if (pulse)
                        StartPulsing();
                    else
                        StopPulsing();
                }
            }
        }

        [CategoryAttribute("Appearance"), DefaultValueAttribute(false), DescriptionAttribute("Determines whether the button stops pulsing after a click event.")]
        public bool StopPulsingAfterClick
        {
            get { return stopPulsingAfterClick; }
            set { stopPulsingAfterClick = value; }
        }

        [CategoryAttribute("Appearance"), DefaultValueAttribute(false), DescriptionAttribute("Determines whether the button automatically resizes itself to fit the 'normal' button graphic.")]
        public bool AutoSize
        {
            get { return autoSize; }
            set
            {
                autoSize = value;
                // Turning AutoSize off leaves the current size unchanged.
                if (autoSize)
                    AutoSizeButton();
            }
        }
        #endregion

        #region "Overloads"
        protected override void OnClick(EventArgs ea)
        {
            // release mouse capture
            Capture = false;
            // Clearing this lets OnMouseMove treat the next captured move inside the button as a
            // fresh press.
            bCanClick = false;

            // make sure we're still within the button before displaying the hover state
            if (ClientRectangle.Contains(PointToClient(Control.MousePosition)))
                enmState = ControlState.Hover;
            else
                enmState = ControlState.Normal;

            // stop pulsing after click, if desired
            if (StopPulsingAfterClick)
            {
                pulse = false;
                StopPulsing();
            }

            Invalidate();
            base.OnClick(ea);
        }

        protected override void OnMouseEnter(EventArgs ea)
        {
            base.OnMouseEnter(ea);

            // set fixed states
            enmState = ControlState.Hover;

            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs mea)
        {
            base.OnMouseDown(mea);
            // Only the left button shows the pressed image; other buttons leave the state
            // untouched.
            if (mea.Button == MouseButtons.Left)
            {
                // set fixed states
                bCanClick = true;
                enmState = ControlState.Pressed;

                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs mea)
        {
            base.OnMouseMove(mea);

            if (ClientRectangle.Contains(mea.X, mea.Y))
            {
                // if inside the client rectangle, and this control has the mouse capture,
                // and the mouse button was pressed, mark the control as pressed (fixes
                // problem of a quick click on the button not changing the pressed state
                // enough to register visually).
                if (enmState == ControlState.Hover && Capture && bCanClick == false)
                {
                    // set fixed states
                    bCanClick = true;
                    enmState = ControlState.Pressed;

                    Invalidate();
                }
            }
            else
            {
                // Dragging out while pressed shows the hover image instead; moving back in with
                // capture still held re-enters the branch above and shows pressed again.
                if (enmState == ControlState.Pressed)
                {
                    // set fixed states
                    bCanClick = false;
                    enmState = ControlState.Hover;

                    Invalidate();
                }
            }
        }

        protected override void OnMouseLeave(EventArgs ea)
        {
            base.OnMouseLeave(ea);
            // A disabled button keeps its disabled image after the pointer leaves.
            if (Enabled)
            {
                enmState = ControlState.Normal;
            }
            else
            {
                enmState = ControlState.Disabled;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pea)
        {
            // The background is painted first so transparent parts of the image show the control
            // background.
            this.OnPaintBackground(pea);

            if (ImageList != null)
            {
                // With the default indexes of 0, every state shows the first image until the
                // indexes are set.
                int index = 0;
                switch (enmState)
                {
                    case ControlState.Normal:
                        index = normalIndex;
                        break;
                    case ControlState.Pressed:
                        index = pressedIndex;
                        break;
                    case ControlState.Hover:
                        index = hoverIndex;
                        break;
                    case ControlState.Disabled:
                        index = disabledIndex;
                        break;
                    default:
                        index = 0;
                        break;
                }

                // The whole client rectangle is drawn; the graphics clip keeps a partial repaint
                // to its own region.
                Rectangle dest = ClientRectangle;
                // The source rectangle starts at the image's top-left corner and has the client
                // size, so the image is drawn at one-to-one scale, not stretched to the button.
                using (Image image = ImageList.Images[index])
                    pea.Graphics.DrawImage(image, dest, 0, 0, dest.Width, dest.Height, GraphicsUnit.Pixel, iaDefault);
            }
        }

        /// <summary>
        /// Does nothing unless AutoSize is on and an ImageList is assigned; only the normal image
        /// decides the size.
        /// </summary>
        protected void AutoSizeButton()
        {
            if (autoSize)
            {
                // resize the button to fit the normal image
                if (ImageList != null)
                {
                    // Each read of ImageList.Images returns a new bitmap, so it is read once and disposed.
                    using (Image normal = ImageList.Images[normalIndex])
                    {
                        if (normal != null)
                            SetClientSizeCore(normal.Width, normal.Height);
                    }
                }
            }
        }

        protected override void OnEnabledChanged(EventArgs ea)
        {
            base.OnEnabledChanged(ea);
            if (Enabled)
            {
                enmState = ControlState.Normal;
            }
            else
            {
                // Disabling also cancels the pulse, so Pulse reads false afterwards and
                // re-enabling does not restart it.
                enmState = ControlState.Disabled;
                pulse = false;
                StopPulsing();
                timer = null;
            }
            Invalidate();
        }

        #endregion

        #region "Other Public and Protected"
        /// <summary>
        /// Runs only when enabled, Pulse is true and no designer host is present, so pulsing never
        /// animates in the forms designer.
        /// </summary>
        protected virtual void StartPulsing()
        {
            if (Enabled && Pulse && !DesignModeDetected())
            {
                if (timer == null)
                {
                    timer = new Timer();
                    timer.Tick += new EventHandler(TimerOnTick);
                }

                // Every start restarts the cycle at full brightness moving darker, even if the
                // timer was already running.
                timer.Interval = PulseInterval;
                gamma = PulseGammaMax;
                gammaShift = -PulseGammaShift;
                timer.Start();
            }
        }

        /// <summary>
        /// Does nothing if pulsing has never started, since the timer is null then.
        /// </summary>
        protected virtual void StopPulsing()
        {
            if (timer != null)
            {
                // Change the image back to its default state
                iaDefault.SetGamma(1f, ColorAdjustType.Bitmap);

                timer.Stop();  // stop pulsing
                Invalidate();
            }
        }

        /// <summary>
        /// The region sets the window's visible shape, letting the button be non-rectangular; mouse
        /// input outside the path does not reach it.
        /// </summary>
        public void SetRegion(GraphicsPath gp)
        {
            Region = new Region(gp);
        }

        protected virtual bool DesignModeDetected()
        {
            // IDesignerHost is offered only while the component is sited in a designer.
            return GetService(typeof(IDesignerHost)) != null;
        }

        /// <summary>
        /// Tracing from StartPulsing: gamma 1.8 with shift -0.2 is within 0.2 of the maximum, so
        /// the step is halved and gamma becomes 1.7, then 1.6, before full 0.2 steps resume in the
        /// middle of the range.
        /// </summary>
        protected virtual void TimerOnTick(object obj, EventArgs e)
        {
            if (gamma - PulseGammaMin < PulseGammaReductionThreshold ||
                PulseGammaMax - gamma < PulseGammaReductionThreshold)
            {
                gamma = gamma + (gammaShift * PulseGammaShiftReduction);
            }
            else
            {
                gamma = gamma + gammaShift;
            }
            // The flip happens after the move, so gamma can end slightly past a bound on the tick
            // that turns it.
            if (gamma <= PulseGammaMin ||
                gamma >= PulseGammaMax)
            {
                gammaShift = -gammaShift;
            }
            iaDefault.SetGamma(gamma, ColorAdjustType.Bitmap);
            Invalidate();
            // Update forces the repaint now so each tick is shown at the timer's pace.
            Update();
        }

        protected virtual void InitializeGraphics()
        {
            cmDefault = new ColorMatrix();
            // Matrix33 scales alpha, so every image is drawn at three quarters of its own opacity.
            cmDefault.Matrix33 = .75F;

            iaDefault = new ImageAttributes();
            iaDefault.SetColorMatrix(cmDefault, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The timer may be null if pulsing never started or the control was disabled.
                if (timer != null)
                {
                    timer.Dispose();
                }
                // Released only when disposing, since ImageAttributes holds a GDI+ object.
                iaDefault.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
