/*
 * Builds one status row for an actor: its sprite picture, a red background bar under a green bar
 * whose width follows HP, and the actor's name. The row subscribes to the actor's OnHPChanged when
 * built and recomputes the green width and the picture on every change. Release must be called
 * when the row is discarded to drop that subscription. Clicking the picture raises OnActorClick
 * with the actor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FensaLio;
using FensaLio.GUI;
using System;
namespace GuardianAngelDevil
{
    public class ActorStats
    {
        public GUIControl Window { get; private set; }
        public Actor Actor
        {
            get
            {
                return m_actor;
            }
        }
        private Actor m_actor;
        private float m_width;
        private float m_height;
        private ImageControl m_actorPic;
        private ImageControl m_actorHPTop;
        private ImageControl m_actorHPBottom;
        private TextControl m_actorName;

        public ActorStatBar.ActorClickHandler OnActorClick;

        /// <summary>
        /// Write-only; x is always 0, since rows are only stacked vertically.
        /// </summary>
        public float YPosition
        {
            set
            {
                Window.Position = new Vector2(0, value);
            }
        }

        public ActorStats(Actor actor, float width, float height, SpriteFont spriteFont, bool alignLeft)
        {
            m_actor = actor;
            actor.OnHPChanged += new EventHandler(DoHPChanged);
            m_width = width;
            m_height = height;
            m_alignLeft = alignLeft;

            Window = new GUIControl();

            //create the sprite image
            m_actorPic = new ImageControl();
            m_actorPic.Image = m_actor.Entity.Sprite.Tile;
            Window.AddControl(m_actorPic);
            Window.Size = new Vector2(width, height);
            m_actorPic.OnMouseLeftDown += new GUIControl.GUIEventHandler(DoActorImageClicked);
            m_actorPic.Visible = true;

            TileSet uiSet = TileSetManager.GetSingleton().GetTileSet("UIElements");
                    
            //background for hp bar
            ITile hpBarTile = uiSet.getTile("HPBar");
            // Taken from the unaltered tileset tile, because the green bar's own rectangle is
            // narrowed later and no longer gives the full width.
            m_origBarWidth = hpBarTile.Rectangle.Width;

            float hpBarX;
            float actorNameX;
            // Left alignment puts the picture at x 0 and the bars and name 10 units past the
            // picture's width. Otherwise the bars and name start at x 0 and the picture sits one
            // bar width to the right.
            if (m_alignLeft)
            {
                hpBarX = 0;
                actorNameX = m_actorPic.Image.Rectangle.Width + 10;
            }
            else
            {
                hpBarX = m_origBarWidth;
                actorNameX = 0;
            }
            m_actorPic.Position = new Vector2(hpBarX, 0);
            {
                //bottom hpBar
                m_actorHPBottom = new ImageControl();
                // Each bar wraps its own new Tile built from the tileset tile's rectangle and
                // image, tinted red or green. The green one is added second, at the same position.
                m_actorHPBottom.Image = new TintedTile(new Tile(hpBarTile.Rectangle, hpBarTile.Image), Color.Red);
                Window.AddControl(m_actorHPBottom);
                m_actorHPBottom.Position = new Vector2(actorNameX, 32);

                //to show player how much life she has remaining
                m_actorHPTop = new ImageControl();
                m_actorHPTop.Image = new TintedTile(new Tile(hpBarTile.Rectangle, hpBarTile.Image), Color.Green);
                Window.AddControl(m_actorHPTop);
                m_actorHPTop.Position = new Vector2(actorNameX, 32);

                //name
                m_actorName = new TextControl(spriteFont, null, new Color());
                // Spaces become line breaks, so a two-word name shows on two lines starting at y
                // 0, while a one-word name is placed lower at y 16.
                m_actorName.Text = actor.Name.Replace(' ', '\n');
                m_actorName.TextColor = Color.White;
                m_actorName.Position = new Vector2(actorNameX, m_actorName.Text.Contains("\n") ? 0 : 16);
                Window.AddControl(m_actorName);
                // Runs the handler once so the bar matches the starting HP.
                DoHPChanged(m_actor, new EventArgs());
            }
        }

        /// <summary>
        /// Stops following the actor's HP once the row is discarded.
        /// </summary>
        public void Release()
        {
            m_actor.OnHPChanged -= DoHPChanged;
        }

        private void DoActorImageClicked(object sender, EventArgs args)
        {
            if (OnActorClick != null)
                OnActorClick(m_actor);
        }

        /// <summary>
        /// The picture is reread from the sprite's current tile on each HP change, besides resizing
        /// the green bar.
        /// </summary>
        private void DoHPChanged(object sender, EventArgs args)
        {
            m_actorPic.Image = m_actor.Entity.Sprite.Tile;
            if (m_actor == null)
                return;

            // For example 15 of 20 HP with a 64 pixel bar gives 0.75 and a width of 48; an HPMax
            // of zero makes this division not finite. HP below zero shows an empty bar.
            float hpPct = Math.Max(0, (float)m_actor.HP / m_actor.HPMax);
            // The width is truncated, so 1 of 3 HP on a 64-unit bar gives 21.
            int newWidth = (int)(hpPct * m_origBarWidth);
            Rectangle hpRect = m_actorHPTop.Image.Rectangle;
            m_actorHPTop.Image.Rectangle = new Rectangle(hpRect.Left, hpRect.Top, newWidth, hpRect.Height);
        }
        private float m_origBarWidth;
        private bool m_alignLeft;
    }
}
