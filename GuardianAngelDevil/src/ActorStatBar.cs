/*
 * Lays out a vertical column of ActorStats rows, one per actor of a single faction, inside
 * BaseWindow. It keeps the column in step with an ActorManager's add and remove events. Rows are
 * stacked 48 units apart from y 0, and clicks on any row's picture are forwarded through
 * OnActorClick.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FensaLio;
using FensaLio.GUI;
using System.Collections.Generic;

namespace GuardianAngelDevil
{
    public class ActorStatBar
    {
        public GUIControl BaseWindow { get; private set; }

        public delegate void ActorClickHandler(Actor actor);
        public ActorClickHandler OnActorClick;

        List<ActorStats> m_actorStats = new List<ActorStats>();
        float m_curY;

        float m_StatHeight = 48;
        float m_width;
        bool m_alignLeft;

        ActorManager m_actorManager;
        Actor.FactionType m_faction;

        SpriteFont m_spriteFont;

        /// <summary>
        /// Assigning a manager unhooks the previous one and hooks the new one. It then releases and
        /// discards every existing row and rebuilds rows for that manager's current actors of the
        /// watched faction. The value must not be null, and reassigning the same manager still
        /// leaves one handler of each kind.
        /// </summary>
        public ActorManager ActorManager
        {
            get
            {
                return m_actorManager;
            }
            set
            {
                if (m_actorManager != null)
                {
                    m_actorManager.OnActorAdded -= DoActorAdded;
                    m_actorManager.OnActorRemoved -= DoActorRemoved;
                }
                m_actorManager = value;
                m_actorManager.OnActorAdded += DoActorAdded;
                m_actorManager.OnActorRemoved += DoActorRemoved;
                foreach (var stats in m_actorStats)
                    stats.Release();
                m_actorStats.Clear();
                BaseWindow.RemoveAllChildren();
                m_curY = 0;

                foreach (var actor in m_actorManager.GetListOfFaction(m_faction))
                {
                    DoActorAdded(actor);
                }
            }
        }

        void DoActorClick(Actor actor)
        {
            if (OnActorClick != null)
                OnActorClick(actor);
        }

        public ActorStatBar(int xLocation, int width, Actor.FactionType factionWatch, SpriteFont spriteFont, bool alignLeft)
        {
            BaseWindow = new GUIControl();
            BaseWindow.Position = new Vector2(xLocation, 0);
            BaseWindow.Size = new Vector2(width, m_StatHeight);
            m_width = width;
            m_faction = factionWatch;
            m_spriteFont = spriteFont;
            m_alignLeft = alignLeft;
        }

        /// <summary>
        /// This is public and also hooked to OnActorAdded, so it filters out other factions itself.
        /// Each new row goes below the last; the third accepted actor lands at y 96.
        /// </summary>
        public void DoActorAdded(Actor actor)
        {
            if (actor.Faction != m_faction)
                return;
            ActorStats stats = new ActorStats(actor, m_width, m_StatHeight, m_spriteFont, m_alignLeft);
            m_actorStats.Add(stats);
            this.BaseWindow.AddControl(stats.Window);
            stats.YPosition = m_curY;
            //do click
            stats.OnActorClick += DoActorClick;
            m_curY += m_StatHeight;
        }

        /// <summary>
        /// The row is taken out of the list and out of BaseWindow, and the remaining rows are
        /// restacked.
        /// </summary>
        public void DoActorRemoved(Actor actor)
        {
            // Rows are matched by reference to the actor; an actor with no row still triggers a
            // restack, which changes nothing.
            ActorStats s = null;
            foreach (var i in m_actorStats)
            {
                if (i.Actor == actor)
                {
                    s = i;
                    break;
                }
            }
            if (s != null)
            {
                s.OnActorClick -= DoActorClick;
                s.Release();
                BaseWindow.RemoveControl(s.Window);
                m_actorStats.Remove(s);
            }
            ReformatControls();
        }

        /// <summary>
        /// Reassigns positions in list order and resets m_curY. Removing the middle of three rows
        /// moves the last from 96 to 48, so the next added row goes to 96.
        /// </summary>
        private void ReformatControls()
        {
            m_curY = 0;
            foreach (var i in m_actorStats)
            {
                i.YPosition = m_curY;
                m_curY += m_StatHeight;
            }
        }
    }
}
