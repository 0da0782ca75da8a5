/*
 * Base for every dungeon room. It owns an ActorManager holding the villain, the hero and the
 * monsters read from the map's tiles, and it drives combat, card handouts and the camera each
 * frame. The static ContentManager and CombatantFactory must be set before any room is built,
 * because the constructor creates monsters and DoCombatEnded and DoTMXEvent load sounds. When the
 * ActorManager reports that combat is over, tiles locked by combat open. Subclasses can override
 * Update, DoTMXEvent and OnMouseClickMap.
 */
namespace GuardianAngelDevil
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using FensaLio;

    public abstract class IDungeonRoom
    {
        Actor m_villain;
        Actor m_hero;
        /// <summary>
        /// Card handout period in seconds. The countdown starts full, so the first card comes one
        /// full period after combat begins.
        /// </summary>
        float m_secondsBetweenCard = 5;
        float m_curCardSeconds = 5;
        /// <summary>
        /// No more cards are handed out while the demon holds this many.
        /// </summary>
        int m_maxCards = 10;

        public bool IsInCombat
        {
            get
            {
                return ActorManager.IsInCombat;
            }
        }

        protected TileMap Map
        {
            get;
            set;
        }

        public static ContentManager ContentManager
        {
            protected get;
            set;
        }

        protected string IsOverClickable
        {
            get;
            private set;
        }

        public static CombatantFactory CombatantFactory
        {
            get;
            set;
        }

        public ActorManager ActorManager
        {
            get;
            private set;
        }

        public Conversation Conversation
        {
            get;
            set;
        }

        public Actor Villain
        {
            get
            {
                return m_villain;
            }
            set
            {
                // Swapping the villain keeps the ActorManager in step by removing the old one and
                // adding the new one. The ActorManager must already exist, which is why the
                // constructor creates it first.
                if ( m_villain != null ) ActorManager.RemoveActor( m_villain );
                m_villain = value;
                if ( m_villain != null ) ActorManager.AddActor( m_villain );
            }
        }

        public Actor Hero
        {
            get
            {
                return m_hero;
            }
            set
            {
                if ( m_hero != null ) ActorManager.RemoveActor( m_hero );
                m_hero = value;
                if ( m_hero != null ) ActorManager.AddActor( m_hero );
            }
        }

        /// <summary>
        /// Default constructor that does the basic setup/parsing of the datas.
        /// </summary>
        public IDungeonRoom( TileMap map, Actor villain, Actor hero )
        {
            Map = map;
            ActorManager = new ActorManager();
            Villain = villain;
            Hero = hero;
            // Load monsters from the map
            for ( int x = 0; x < map.Width; x++ )
            {
                for ( int y = 0; y < map.Height; y++ )
                {
                    // Every tile is scanned. A tile tagged Monster spawns the actor named by that
                    // tag's value, placed at the tag's point.
                    TileMap.TileInfo info = Map.GetTileInfo( x, y );
                    TileTag tag = info.tag;
                    if ( info.tag != null && tag.Data.ContainsKey( "Monster" ) )
                    {
                        // Create the monster entity
                        Actor actor = CombatantFactory.CreateActor( tag.Data["Monster"] );
                        ActorManager.AddActor( actor );
                        actor.Entity.Map = Map;
                        actor.Entity.TileLocation = tag.Point;
                    }
                }
            }
            // Only after this subscription does the end of a fight open this room's combat locks.
            this.ActorManager.OnCombatEnded += new EventHandler( DoCombatEnded );
        }

        public void DoCombatEnded( object sender, EventArgs args )
        {
            bool roomComplete = false;
            for ( int x = 0; x < Map.Width; x++ )
            {
                for ( int y = 0; y < Map.Height; y++ )
                {
                    TileMap.TileInfo info = Map.GetTileInfo( x, y );
                    TileTag tag = info.tag;
                    // Each tile tagged Lock=Combat gets the OpenDoorDown tile and loses its
                    // collision, so it can be walked through.
                    if ( info.tag != null && tag.Data.ContainsKey( "Lock" ) && tag.Data["Lock"] == "Combat" )
                    {
                        Map.SetTile( 1, tag.Name, "Tiles.OpenDoorDown" );
                        Map.SetCollision( tag, false );
                        roomComplete = true;
                        // Dropping Hover and HoverTitle stops the locked-door tooltip from showing
                        // once the door is open.
                        if ( tag.Data.ContainsKey( "Hover" ) )
                        {
                            tag.Data.Remove( "Hover" );
                            tag.Data.Remove( "HoverTitle" );
                        }
                    }
                }
            }
            // The unlock sound plays once, however many locks opened, and not at all if none did.
            if ( roomComplete )
            {
                // play sound about being unlocked.
                SoundEffect effect = ContentManager.Load<SoundEffect>( "Tick" );
                effect.Play();
            }
        }

        /// <summary>
        /// Update the game state.
        /// </summary>
        /// <param name="deltaTime">Time since last frame.</param>
        public virtual void Update( float deltaTime, Microsoft.Xna.Framework.Graphics.Viewport viewport )
        {
            // While a conversation runs, actors and combat are frozen. Only the camera call below
            // still runs.
            if ( this.Conversation == null || this.Conversation.IsEnded )
            {
                this.ActorManager.Update( deltaTime );
                if ( !this.ActorManager.IsInCombat && this.ActorManager.IsEligableForCombat() )
                {
                    // Starting combat refills the card timer, so each fight's first card comes a
                    // full period in.
                    m_curCardSeconds = m_secondsBetweenCard;
                    this.ActorManager.StartCombat();
                }
                if ( this.ActorManager.IsInCombat )
                {
                    m_curCardSeconds -= deltaTime;
                    // For example, at 60 frames a second deltaTime is about 0.0167, so a card is
                    // due after about 300 frames of combat. None is given while the demon already
                    // holds 10.
                    if ( m_curCardSeconds <= 0 )
                    {
                        m_curCardSeconds = m_secondsBetweenCard;
                        if ( (Villain as Demon).Cards.Count < m_maxCards )
                            (Villain as Demon).GiveCard( CardPicker.Singleton.PickCard() );
                    }
                }
            }
            // This runs every frame, whether or not a conversation is running.
            Villain.Entity.UpdateCamera( viewport.Width, viewport.Height );
        }

        public virtual void DoTMXEvent( TileMap.TileInfo sender, EventArgs TileEventArgs )
        {
            // This lets us have multiple locations for one tile but still have the sound played.
            if ( sender.tag.Data.ContainsKey( "Sound" ) )
            {
                string dataStr = sender.tag.Data["Sound"];
                // A value of two names joined by a comma plays both sounds, so one tag can carry
                // several.
                string[] sounds = dataStr.Split( ',' );
                foreach ( string soundName in sounds )
                {
                    SoundEffect effect = ContentManager.Load<SoundEffect>( soundName );
                    effect.Play();
                }
            }
        }

        /// <summary>
        /// Get an actor at a certain cursor location
        /// </summary>
        /// <param name="clickPoint">The cursor location to check at.</param>
        /// <returns>The actor found or null if no actor was found at that location.</returns>
        public Actor GetActorUnderCursor( Point clickPoint )
        {
            // Returns the first match in Actors order when several entities overlap the point.
            foreach ( Actor monster in ActorManager.Actors )
                if ( monster.Entity.IsClicked(clickPoint) )
                    return monster;
            return null;
        }

        public virtual bool OnMouseClickMap( Microsoft.Xna.Framework.Input.MouseState mouseState, Card selectedCard )
        {
            TilePoint point = this.Map.getSquareUnderScreenPoint( new Vector2( mouseState.X, mouseState.Y ) );
            TileMap.TileInfo info = Map.GetTileInfo( point.X, point.Y );
            // With a card selected, the click only applies the card and the villain does not move.
            if ( selectedCard != null )
            {
                switch ( selectedCard.Target )
                {
                    case Card.TargetType.TargetMonster:
                        {
                            Actor monsterTarget = GetActorUnderCursor(new Point(mouseState.X, mouseState.Y));
                            // Clicking empty floor or the villain itself leaves the card unused
                            // and returns false.
                            if ( monsterTarget != null && monsterTarget != Villain )
                                (selectedCard as AffectMonsterCard).AffectMonster( monsterTarget );
                            else
                                return false;
                        }
                        break;
                    // Floor cards throw. Any other target type falls through and returns true with
                    // no effect.
                    case Card.TargetType.TargetFloor:
                        throw new NotImplementedException( "Need to implement floor targets" );
                }
            }
            else
            {
                if ( info != null )
                {
                    if ( info.tag != null )
                    {
                        // Records the clicked tile's tag name, or null for untagged or missing
                        // tiles.
                        IsOverClickable = info.tag.Name;
                    }
                    else
                    {
                        IsOverClickable = null;
                    }
                }
                else
                {
                    IsOverClickable = null;
                }
                // Make the villain walk on the map
                Villain.Entity.MoveTo( point, -1 );
            }
            return true;
        }

        /// <summary>
        /// Returns true if there are multiple factions on the map. Since monsters and hero's that sneak inside the dungeon are villains.
        /// </summary>
        /// <returns> True if there are multiple factions on the map</returns>
        public bool HasMultipleFactions()
        {
            // Same test as IsEligableForCombat: a living Hero and a living Monster are both
            // present.
            return ActorManager.IsEligableForCombat();
        }
    }
}
