using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TomShane.Neoforce.Controls;
using EventArgs = System.EventArgs;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace BlackAndWhiteBalance
{
    /// <summary>
    /// Runs the dot simulation on the CPU each Update, uploads the result as a 384x384 texture and
    /// draws it scaled into the play area, optionally followed by blur and threshold passes.
    /// </summary>
    public class Core : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Manager manager;

        HUD hud;

        /// <summary>
        /// Static so a single dot set is shared by every Core; MaxDots entries are allocated but
        /// only the first DotSystem.numDots are simulated.
        /// </summary>
        static Dot[] dots;
        static uint[] colourData;
        Control[] controls;
        /// <summary>
        /// Only indices below numControls are live; the rest of the array holds reusable, hidden
        /// Control objects.
        /// </summary>
        uint numControls;

        Texture2D playAreaTexture;

        bool isPaused;
        bool controlsVisible = true;
        float timeScale = 1;

        int currentControl;
        bool isCurrentControlGrabbed;

        Texture2D originalScreenResolveTexture;
        uint[] backBufferData;

        bool blurEnabled;
        float blurAmount = 0.5f;
        Effect blurEffect;

        bool blackAndWhiteEnabled;
        float blackAndWhiteThreshold = 0.5f;
        Effect blackAndWhiteEffect;

        public GraphicsDeviceManager Graphics
        {
            get { return graphics; }
        }
        public Manager GUIManager
        {
            get { return manager; }
        }

        public Control[] Controls
        {
            get { return controls; }
        }
        /// <summary>
        /// Values above MaxControls are stored as MaxControls, so AddControl can tell from an
        /// unchanged count that no slot was free.
        /// </summary>
        public uint NumControls // Setter includes a cap to the max number of controls
        {
            get { return numControls; }
            set
            {
                if (value > Const.MaxControls)
                { numControls = Const.MaxControls; }
                else
                { numControls = value; }
            }
        }
        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }
        public float TimeScale
        {
            get { return timeScale; }
            set { timeScale = value; }
        }

        /// <summary>
        /// The setter also updates the HUD, so assign the field directly only when that refresh is
        /// not wanted.
        /// </summary>
        public int CurrentControl
        {
            get { return currentControl; }
            set
            {
                currentControl = value;
                hud.SetupCurrentControl(currentControl);
            }
        }
        public bool IsCurrentControlGrabbed
        {
            get { return isCurrentControlGrabbed; }
            set { isCurrentControlGrabbed = value; }
        }

        public bool BlurEnabled
        {
            get { return blurEnabled; }
            set { blurEnabled = value; }
        }
        public float BlurAmount
        {
            get { return blurAmount; }
            set { blurAmount = value; }
        }

        public bool BlackAndWhiteEnabled
        {
            get { return blackAndWhiteEnabled; }
            set { blackAndWhiteEnabled = value; }
        }
        public float BlackAndWhiteThreshold
        {
            get { return blackAndWhiteThreshold; }
            set { blackAndWhiteThreshold = value; }
        }

        public Core()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            // With a variable step, elapsed time in Update changes from frame to frame, and dot
            // movement is scaled by it.
            base.IsFixedTimeStep = false; // Causes game to run at fastest rate, aka as many as times as Update or Draw can run
            graphics.SynchronizeWithVerticalRetrace = false; // Turn off VSync (no locking to 60Hz)

            IsMouseVisible = true; // Make the mouse cursor visible
            graphics.IsFullScreen = false;
            graphics.PreferredBackBufferWidth = Const.WindowWidth; // Set the width of the backbuffer, aka the window
            graphics.PreferredBackBufferHeight = Const.WindowHeight; // Set the height of the backbuffer, aka the window
        }

        protected override void Initialize()
        {
            // Initalize all the dots and randomize their locations
            dots = new Dot[DotSystem.MaxDots];
            for (int i = 0; i < DotSystem.MaxDots; ++i)
            {
                dots[i] = new Dot();
            }
            RandomizeDots();
            // ------------------------

            manager = new Manager(this, graphics);
            manager.Initialize();

            #region Assigning control textures to control's static properties
            Control.AttractiveIconEnabled = Content.Load<Texture2D>("ControlSprites\\Attractive_Enabled");
            Control.RepulsiveIconEnabled = Content.Load<Texture2D>("ControlSprites\\Repulsive_Enabled");
            Control.PushUpIconEnabled = Content.Load<Texture2D>("ControlSprites\\PushUp_Enabled");
            Control.PushDownIconEnabled = Content.Load<Texture2D>("ControlSprites\\PushDown_Enabled");

            Control.AttractiveIconDisabled = Content.Load<Texture2D>("ControlSprites\\Attractive_Disabled");
            Control.RepulsiveIconDisabled = Content.Load<Texture2D>("ControlSprites\\Repulsive_Disabled");
            Control.PushUpIconDisabled = Content.Load<Texture2D>("ControlSprites\\PushUp_Disabled");
            Control.PushDownIconDisabled = Content.Load<Texture2D>("ControlSprites\\PushDown_Disabled");

            Control.AttractiveIconEnabledSelected = Content.Load<Texture2D>("ControlSprites\\Attractive_Enabled_Selected");
            Control.RepulsiveIconEnabledSelected = Content.Load<Texture2D>("ControlSprites\\Repulsive_Enabled_Selected");
            Control.PushUpIconEnabledSelected = Content.Load<Texture2D>("ControlSprites\\PushUp_Enabled_Selected");
            Control.PushDownIconEnabledSelected = Content.Load<Texture2D>("ControlSprites\\PushDown_Enabled_Selected");

            Control.AttractiveIconDisabledSelected = Content.Load<Texture2D>("ControlSprites\\Attractive_Disabled_Selected");
            Control.RepulsiveIconDisabledSelected = Content.Load<Texture2D>("ControlSprites\\Repulsive_Disabled_Selected");
            Control.PushUpIconDisabledSelected = Content.Load<Texture2D>("ControlSprites\\PushUp_Disabled_Selected");
            Control.PushDownIconDisabledSelected = Content.Load<Texture2D>("ControlSprites\\PushDown_Disabled_Selected");

            Control.InvisbleIcon = Content.Load<Texture2D>("ControlSprites\\Invisible");
            #endregion

            #region Prepopulate the controls array
            controls = new Control[Const.MaxControls];
            for (int i = 0; i < controls.Length; ++i)
            {
                // Every control object is created up front and reused, so adding and removing
                // controls never allocates.
                controls[i] = new Control(this, manager, i);
            }
            // Set the first control to be the initial, defaut control
            controls[0].Visible = true;
            // Gives the game one control at start; numControls goes from 0 to 1 and the control is
            // selected and grabbed.
            AddControl();
            #endregion

            // AddControl has already grabbed control 0; this keeps it stuck to the mouse from the
            // first frame.
            isCurrentControlGrabbed = true;

            // DrawOrders.Debug puts the counter after other components so it is drawn over them.
            FPS fps = new FPS(this);
            fps.DrawOrder = (int)DrawOrders.Debug;
            this.Components.Add(fps);
            
            base.Initialize();
        }

        public void RandomizeDots() {
            for (int i = 0; i < DotSystem.MaxDots; ++i)
            {
                // Next's upper bound is exclusive, so positions are whole numbers from 0 to 383,
                // always valid indexes into colourData.
                dots[i].position = new Vector2(RandomHelper.rand.Next(0, Const.PlayAreaDotWidth), 
                    RandomHelper.rand.Next(0, Const.PlayAreaDotHeight));
            }
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Post-processing resolves the back buffer and draws over it more than once per frame;
            // preserving contents keeps the earlier passes from being lost.
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which is used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // One packed colour per dot cell, in row-major order: index = x + y *
            // PlayAreaDotWidth.
            colourData = new uint[Const.PlayAreaDotWidth * Const.PlayAreaDotHeight];

            playAreaTexture = new Texture2D(GraphicsDevice, Const.PlayAreaDotWidth, Const.PlayAreaDotHeight);

            Components.Add(hud = new HUD(this));

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            SurfaceFormat format = pp.BackBufferFormat;

            // Set up resolvetextures for game
            originalScreenResolveTexture = new Texture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false, format);
            backBufferData = new uint[pp.BackBufferWidth * pp.BackBufferHeight];

            blackAndWhiteEffect = Content.Load<Effect>("Effects\\BlackAndWhite");
            blurEffect = Content.Load<Effect>("Effects\\GaussianBlur");
        }

        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime gameTime)
        {
            // The whole elapsed time in milliseconds, fractions included, so every frame moves the
            // dots by the time it really took.
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds * timeScale;

            #region Get user control's position and transform to window space
            if (isCurrentControlGrabbed)
            {
                MouseState mouseState = Mouse.GetState();
                // Integer division maps two screen pixels to one dot cell; for example a mouse at
                // x=600 becomes (600-256)/2 = 172.
                Vector2 newPosition = new Vector2((mouseState.X - Const.PlayAreaRenderRectangle.Left) / Const.PlayAreaToScreenScale,
                    (mouseState.Y - Const.PlayAreaRenderRectangle.Top) / Const.PlayAreaToScreenScale);
                if (newPosition.X < 0) {
                    newPosition.X = 0;
                }
                else if (newPosition.X > Const.PlayAreaDotWidth - 1) {
                    newPosition.X = Const.PlayAreaDotWidth - 1;
                }
                if (newPosition.Y < 0)
                {
                    newPosition.Y = 0;
                }
                else if (newPosition.Y > Const.PlayAreaDotHeight- 1)
                {
                    newPosition.Y = Const.PlayAreaDotHeight - 1;
                }
                // The clamp keeps the control inside 0..383 even while the mouse is outside the
                // play area.
                controls[CurrentControl].Position = newPosition;
            }
            #endregion

            if (!isPaused)
            {
                // The whole texture is cleared every frame, so a dot shows only at its current
                // position and leaves no trail.
                for (int i = 0; i < Const.PlayAreaDotWidth * Const.PlayAreaDotHeight; ++i)
                {
                    colourData[i] = Const.BGColour;
                }

                #region Move each dot based on the surrounding controls
                // Then get the render coordinates of each dot
                for (int i = 0; i < DotSystem.numDots; ++i)
                {
                    // For each dot, we need to update their velocity
                    // by going through each control, and accumulating
                    // their movements based on every control
                    Vector2 accumulatedVelocity = Vector2.Zero;
                    for (int j = 0; j < NumControls; ++j)
                    {
                        if (controls[j].Enabled)
                        {
                            Vector2 toDot = dots[i].position - controls[j].Position;
                            // A dot sitting exactly on a control is skipped, since dividing by a
                            // zero squared length would give NaN.
                            if (toDot.X == 0 && toDot.Y == 0) {
                                continue;
                            }
                            switch (controls[j].Type) {
                                case Control.ControlType.Attractive:
                                    accumulatedVelocity += -toDot / toDot.LengthSquared() * controls[j].strength;
                                    break;
                                case Control.ControlType.Repulsive:
                                    accumulatedVelocity += toDot / toDot.LengthSquared() * controls[j].strength;
                                    break;
                                case Control.ControlType.PushUp:
                                    // Pushes along (-1,-1), so both X and Y fall by the same
                                    // amount, with force falling off with the square of distance.
                                    accumulatedVelocity += -Vector2.One * controls[j].strength * 10 / toDot.LengthSquared();
                                    break;
                                case Control.ControlType.PushDown:
                                    accumulatedVelocity += Vector2.One * controls[j].strength * 10 / toDot.LengthSquared();
                                    break;
                            }
                        }
                    }
                    // Velocity is rebuilt from the controls each frame and not carried over, so
                    // dots have no momentum.
                    dots[i].velocity = accumulatedVelocity;
                    // Move the dot in a new direction according to the new velocity
                    dots[i].position += accumulatedVelocity * elapsedTime;
                    
                    // Clamp the dot's position to the play area
                    if (dots[i].position.X < 0) {
                        dots[i].position.X = 0;
                    }
                    else if (dots[i].position.X > Const.PlayAreaDotWidth - 1) {
                        dots[i].position.X = Const.PlayAreaDotWidth - 1;
                    }
                    else if (float.IsNaN(dots[i].position.X) || float.IsInfinity(dots[i].position.X))
                    {
                        dots[i].position.X = 0;
                        dots[i].velocity = Vector2.Zero;
                    }
                    if (dots[i].position.Y < 0)
                    {
                        dots[i].position.Y = 0;
                    }
                    else if (dots[i].position.Y > Const.PlayAreaDotHeight - 1)
                    {
                        dots[i].position.Y = Const.PlayAreaDotHeight - 1;
                    }
                    else if (float.IsNaN(dots[i].position.Y) || float.IsInfinity(dots[i].position.Y))
                    {
                        dots[i].position.Y = 0;
                        dots[i].velocity = Vector2.Zero;
                    }


                    // The clamps above keep both truncated coordinates in 0..383, so this index
                    // always lies inside colourData.
                    colourData[(int)(dots[i].position.X) + (int)(dots[i].position.Y) * Const.PlayAreaDotWidth] = Const.DotColour;
                }

                #endregion

                // And we need to update the texture of the playarea with the new results
                playAreaTexture.SetData(colourData);
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);
            ResetGraphicsDevice();

            // Draw play area
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            spriteBatch.Draw(playAreaTexture, Const.PlayAreaRenderRectangle, Color.White);
            spriteBatch.End();

            #region Post processing
            // Copies the drawn frame into a texture so the effects can read it as their source.
            if (blurEnabled || blackAndWhiteEnabled)
            {
                ResolveBackBuffer(originalScreenResolveTexture);
            }

            if (blurEnabled)
            {
                blurEffect.CurrentTechnique = blurEffect.Techniques["GaussianBlur"];

                // Pass 1: draw the scene into rt1, using a horizontal blur effect.
                SetBlurEffectParameters(1.0f / originalScreenResolveTexture.Width, 0);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, blurEffect);

                spriteBatch.Draw(originalScreenResolveTexture, Vector2.Zero, Color.White);

                spriteBatch.End();

                // Resolve rt1.
                ResolveBackBuffer(originalScreenResolveTexture);

                // Pass 2: draw from rt1 into rt2, using a vertical blur effect.
                SetBlurEffectParameters(0, 1.0f / originalScreenResolveTexture.Height);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, blurEffect);

                spriteBatch.Draw(originalScreenResolveTexture, Vector2.Zero, Color.White);

                spriteBatch.End();

                // Resolve rt2.
                ResolveBackBuffer(originalScreenResolveTexture);
            }

            if (blackAndWhiteEnabled)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, blackAndWhiteEffect);
                blackAndWhiteEffect.CurrentTechnique = blackAndWhiteEffect.Techniques["BlackAndWhite"];
                blackAndWhiteEffect.Parameters["Threshold"].SetValue(blackAndWhiteThreshold);
                spriteBatch.Draw(originalScreenResolveTexture, Vector2.Zero, Color.White);

                spriteBatch.End();
            }
            #endregion

            base.Draw(gameTime);
        }

        /// <summary>
        /// Copies what has been drawn so far into the texture, as ResolveBackBuffer did in XNA 3.1.
        /// </summary>
        void ResolveBackBuffer(Texture2D texture)
        {
            GraphicsDevice.GetBackBufferData(backBufferData);
            texture.SetData(backBufferData);
        }

        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = blurEffect.Parameters["SampleWeights"];
            offsetsParameter = blurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Without this the sum of the weights depends on blurAmount, and the image would
                // get brighter or darker.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        float ComputeGaussian(float n)
        {
            // blurAmount is used as the Gaussian's spread; a value of 0 would divide by zero in
            // the exponent.
            float theta = blurAmount;

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        public void ResetGraphicsDevice()
        {
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            // Standard alpha blending for sprites drawn after this; the play-area draw itself
            // turns blending off with BlendState.Opaque.
            GraphicsDevice.BlendState = BlendState.NonPremultiplied;
        }

        public void AddControl() {
            uint oldNumControls = numControls;
            NumControls++;
            // The count stays the same when MaxControls controls already exist, and then nothing
            // is added.
            if (oldNumControls < numControls)
            {
                controls[numControls - 1].Visible = controlsVisible;
                controls[numControls - 1].Position = new Vector2(Const.PlayAreaDotWidth / 2, Const.PlayAreaDotHeight / 2);
                SelectControl((int)NumControls - 1);
                GrabControl((int)NumControls - 1);
            }
        }
        public void RemoveControl(int id)
        {
            // With no controls left there is nothing to remove, and NumControls-- would wrap the
            // uint round to the cap of MaxControls.
            if (numControls == 0)
            {
                return;
            }
            Control removedControl = controls[id];
            // Clears the flag while the selected control is still at currentControl, before the
            // shift below moves it.
            controls[currentControl].IsSelected = false;

            // Moves every later slot down by one and renumbers it, so the live controls stay
            // packed in 0..numControls-1 in their old order.
            for (int i = id; i < Const.MaxControls - 1; ++i)
            {
                controls[i] = controls[i + 1];
                controls[i].Id = i;
            }
            // The removed object is reused as the spare last slot rather than thrown away.
            controls[Const.MaxControls - 1] = removedControl;
            controls[Const.MaxControls - 1].ResetToNonExistant((int)Const.MaxControls - 1);

            NumControls--;
            // Moves selection to index 0 after any removal; when the last control has just been
            // removed, slot 0 is an unused control. The panel is refreshed even when index 0 was
            // already current, since another control now stands there.
            SelectControl(0);
            hud.SetupCurrentControl(currentControl);
        }

        internal void ClickControl(int id)
        {
            controls[currentControl].IsSelected = false;
            // Clicking another control selects it and releases the grab; clicking the current one
            // toggles the grab.
            if (currentControl != id)
            {
                CurrentControl = id;
                isCurrentControlGrabbed = false;
            }
            else if (!isCurrentControlGrabbed)
            {
                GrabControl(id);
            }
            else
            {
                isCurrentControlGrabbed = false;
            }
            controls[currentControl].IsSelected = true;
        }
        public void SelectControl(int id)
        {
            controls[currentControl].IsSelected = false;
            if (currentControl != id)
            {
                CurrentControl = id;
                isCurrentControlGrabbed = false;
            }
            controls[currentControl].IsSelected = true;
        }
        public void GrabControl(int id) {
            Vector2 windowCoords = ConvertPlayAreaCoordsToWindowCoords(controls[id].Position);
            // Moves the cursor onto the control so the drag in Update does not make it jump.
            Mouse.SetPosition((int)windowCoords.X, (int)windowCoords.Y);
            isCurrentControlGrabbed = true;
        }
        public void GrabNextControlInList() {
            if (numControls > 0)
            {
                int newIndex = currentControl + 1;
                if (newIndex > numControls - 1)
                {
                    newIndex = 0;
                }
                SelectControl(newIndex);
                GrabControl(newIndex);
            }
        }
        internal void ToggleControlVisibility()
        {
            bool visible = !controlsVisible;
            for (int i = 0; i < numControls; ++i)
            {
                controls[i].Visible = visible;
            }
            controlsVisible = visible;
        }

        public Vector2 ConvertPlayAreaCoordsToWindowCoords(Vector2 position)
        {
            // Truncates to a whole dot cell before scaling, so the result is the top-left pixel of
            // that cell's 2x2 block.
            return new Vector2((int)position.X * Const.PlayAreaToScreenScale + Const.PlayAreaRenderRectangle.Left,
                (int)position.Y * Const.PlayAreaToScreenScale + Const.PlayAreaRenderRectangle.Top);
        }
    }
}
