/*
 * Holds a room's actors and runs turn-based combat over them. AddActor, RemoveActor and
 * SwapFactions notify listeners through the public delegate fields. StartCombat queues every
 * living actor; each Update call then counts down a shared turn timer and lets the actor at the
 * front of the queue act. Combat ends inside Update once the living actors no longer include both
 * a Hero and a Monster, which raises OnCombatEnded.
 */
namespace GuardianAngelDevil
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    public class ActorManager
    {
        private List<Actor> m_actors = new List<Actor>();
        /// <summary>
        /// Turn order. An actor that takes its turn goes back to the end, and a dead one is dropped
        /// when it is reached.
        /// </summary>
        private Queue<Actor> m_combatQueue = new Queue<Actor>();
        private float m_combatTurnTime = 0;
        /// <summary>
        /// Seconds between turns. StartCombat and each turn taken reset the countdown to this
        /// value.
        /// </summary>
        private float m_maxCombatTurnTime = 1;

        public bool IsInCombat
        {
            get;
            private set;
        }

        public List<Actor> Actors
        {
            get { return m_actors; }
        }

        public ActorManager()
        {
        }

        public void AddActor( Actor actor )
        {
            m_actors.Add(actor);
            if ( OnActorAdded != null )
                OnActorAdded(actor);
        }

        public void RemoveActor( Actor actor )
        {
            m_actors.Remove( actor );
            if ( OnActorRemoved != null )
                OnActorRemoved( actor );
        }

        public void SwapFactions()
        {
            foreach ( Actor actor in m_actors )
            {
                // Listeners see the actor removed under its old faction and added again under its
                // new one. Actors of neither faction still raise both events, unchanged.
                if ( OnActorRemoved != null )
                    OnActorRemoved(actor);
                Actor.FactionType faction = actor.Faction;
                if ( faction == Actor.FactionType.Hero )
                    actor.Faction = Actor.FactionType.Monster;
                else if ( faction == Actor.FactionType.Monster )
                    actor.Faction = Actor.FactionType.Hero;
                if ( OnActorAdded != null )
                    OnActorAdded(actor);
            }
        }

        public void Update( float deltaTime )
        {
            foreach ( Actor actor in m_actors )
                actor.Update(deltaTime);

            if ( IsInCombat )
            {
                // This is checked before any turn, so no turn is taken once one side has no living
                // actors left.
                if ( !IsEligableForCombat() )
                {
                    IsInCombat = false;
                    if ( OnCombatEnded != null )
                        OnCombatEnded(this, new EventArgs());
                }
                else
                {
                    m_combatTurnTime -= deltaTime;
                    // A dead actor leaves the timer below zero, so the next queued actor acts on
                    // the following frame without waiting.
                    if ( m_combatTurnTime < 0 )
                    {
                        Actor actor = m_combatQueue.Dequeue();
                        if ( !actor.IsDead )
                        {
                            actor.TakeTurn( this );
                            m_combatQueue.Enqueue( actor );
                            m_combatTurnTime = m_maxCombatTurnTime;
                        }
                    }
                }
            }
        }

        public bool IsEligableForCombat()
        {
            bool heroFaction = false;
            bool monsterFaction = false;
            foreach ( Actor actor in m_actors )
            {
                if ( !actor.IsDead )
                {
                    if ( actor.Faction == Actor.FactionType.Monster )
                        monsterFaction = true;
                    else if ( actor.Faction == Actor.FactionType.Hero )
                        heroFaction = true;
                }
            }
            // True only with at least one living Hero and one living Monster. For example, two
            // living heroes and only dead monsters gives false.
            if ( heroFaction )
                return monsterFaction;
            return false;
        }

        public void StartCombat()
        {
            IsInCombat = true;
            m_combatTurnTime = m_maxCombatTurnTime;
            m_combatQueue.Clear();
            // Queue order follows m_actors order and holds living actors only.
            foreach ( Actor actor in m_actors )
            {
                if ( !actor.IsDead )
                {
                    m_combatQueue.Enqueue( actor );
                    actor.InitCombat();
                }
            }
        }

        public List<Actor> GetListOfFaction( Actor.FactionType faction )
        {
            // Returns a new list, so callers may change it without touching m_actors.
            List<Actor> actors = new List<Actor>();
            foreach ( Actor actor in m_actors )
            {
                if ( actor.Faction == faction && !actor.IsDead )
                {
                    actors.Add( actor );
                }
            }
            return actors;
        }

        public delegate void ActorChangedHandler( Actor actor );

        public ActorChangedHandler OnActorAdded;
        public ActorChangedHandler OnActorRemoved;
        public EventHandler OnCombatEnded;
    }
}
