/*
 * Draws a frames-per-second figure in the top-left corner, switched on and off by holding tilde
 * and 0 together. Update watches for the moment that key pair becomes pressed and rolls a
 * one-second window while active. Draw adds one to the frame counter after each draw, so the
 * figure shown is the number of draws counted in the last completed second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BlackAndWhiteBalance
{
    public class FPS : DrawableGameComponent
    {
        private Core core;

        private SpriteBatch spriteBatch;
        private SpriteFont debugFont;

        /// <summary>
        /// Both states are kept so the toggle fires once per press of the pair, not on every frame
        /// it stays held.
        /// </summary>
        private KeyboardState currentKeyboardState;
        private KeyboardState previousKeyboardState;

        private bool isActive = false;

        private int frameRate;
        private int frameCounter;

        private TimeSpan elapsedTime;

        public FPS(Core core) : base(core)
        {
            this.core = core;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(core.GraphicsDevice);
            base.LoadContent();
            debugFont = core.Content.Load<SpriteFont>("Spritefonts\\Debug");
        }

        public override void Update(GameTime gameTime)
        {
            previousKeyboardState = currentKeyboardState;
            currentKeyboardState = Keyboard.GetState();

            if (currentKeyboardState.IsKeyDown(Keys.OemTilde) && currentKeyboardState.IsKeyDown(Keys.D0))
            {
                // True only on the first frame both keys are down; holding them afterwards changes
                // nothing.
                if (previousKeyboardState.IsKeyUp(Keys.OemTilde) || previousKeyboardState.IsKeyUp(Keys.D0))
                {
                    isActive = !isActive;
                    ResetCount();
                }
            }

            if (isActive)
            {
                elapsedTime += gameTime.ElapsedGameTime;

                // Subtracting one second keeps the overshoot; for example 1.016 s leaves 0.016 s
                // for the next window.
                if (elapsedTime > TimeSpan.FromSeconds(1))
                {
                    elapsedTime -= TimeSpan.FromSeconds(1);
                    frameRate = frameCounter;
                    frameCounter = 0;
                }
            }
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (isActive)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spriteBatch.DrawString(debugFont, "" + frameRate,
                                          new Vector2(10, 10), Color.Black);
                spriteBatch.End();

                // Counted in Draw, so the figure is frames drawn rather than updates run.
                frameCounter++;
            }

            base.Draw(gameTime);
        }

        private void ResetCount()
        {
            elapsedTime = TimeSpan.Zero;
            frameCounter = 0;
        }
    }
}
