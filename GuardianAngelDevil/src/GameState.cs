using System;
using System.Collections.Generic;
using FensaLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using FensaLio.GUI;
using Microsoft.Xna.Framework.Design;
namespace GuardianAngelDevil
{
	internal class GameState : IGameState
	{
		/// <summary>
		/// This function is called when the IGameState class is put into use
		/// the first time.  This is a good place to initalize the class and set
		/// up the GUI that persists.
		/// </summary>
		/// <param name="graphicsDevice">The graphicsDeviceManager that 
		/// told us we are ready to load the content
		/// </param>
		/// <param name="content">The content manager that was provided by 
		/// the graphicsDevice</param>
		public override void LoadContent( GraphicsDevice graphicsDevice, ContentManager content )
		{
			// These static hooks must be set before any room, actor, card or tile set is built,
			// since those classes load through them.
			TileSet.ContentManager = content;
			IDungeonRoom.ContentManager = content;
			CombatantFactory.ResourcePath = content.RootDirectory;
			Actor.Content = content;
			Actor.GraphicsDevice = graphicsDevice;
			Card.Content = content;
			//////////////////////
			// Load equipment
			//////////////////////
			m_equipmentManager = new EquipmentManager(content.RootDirectory + "/Items.xml");

			//////////////////////
			// Combatants
			//////////////////////
			m_combatantFactory = new CombatantFactory( "Combatants.xml" );
			// Rooms build monsters through this static factory, so it must be assigned before the
			// first CreateRoom call below.
			IDungeonRoom.CombatantFactory = m_combatantFactory;
			CombatantFactory.EquipmentManager = m_equipmentManager;

			//////////////////////
			// Dungeon Rooms
			//////////////////////
			m_dungeonRoomFactory.AddMapping( "DungeonEntrance.tmx", "DungeonStartRoom" );
			// Keys are map file names and must be unique, since AddMapping uses Dictionary.Add and
			// throws on a duplicate name; an unmapped map becomes a GenericDungeonRoom.
			m_dungeonRoomFactory.AddMapping( "DungeonRoom1.tmx", "DungeonFirstRoom" );
			m_dungeonRoomFactory.AddMapping( "DungeonBossRoom.tmx", "DungeonBossRoom" );

			//////////////////////
			// Basic Setup
			//////////////////////
			m_graphics = graphicsDevice;
			spriteBatch = new SpriteBatch( graphicsDevice );
			m_mapManager = new MapManager( content, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height );

			// The particle tile set has to be loaded here because the emitter set up near the end
			// looks it up by the name "Particles".
			TileSetManager.GetSingleton().LoadTileSet( "Particles", content.RootDirectory + "/", "Particles.xml" );

			//////////////////////
			// GUI
			//////////////////////
			m_guiSystem = new GUISystem( graphicsDevice );
			// The "UIElements" name is looked up again whenever the cursor switches between
			// "Arrow" and "GlowArrow".
			TileSet guiTiles = TileSetManager.GetSingleton().LoadTileSet( "UIElements", content.RootDirectory + "/", "UIElements.xml" );
			m_guiSystem.DefaultCursor = guiTiles.getTile( "Arrow" );
			m_guiSystem.OnMouseLeftClick += new GUISystem.MouseEventHandler( OnMouseClickMap );
			m_guiSystem.OnMouseRightClick += new GUISystem.MouseEventHandler( OnMouseRightClick );
			m_guiSystem.OnMouseHover += new GUISystem.MouseEventHandler( OnMouseHoverMap );
			// Every control below is added to this root, so it must exist before the tooltip and
			// stat bars are attached.
			m_guiSystem.RootControl = new GUIControl();

			m_tooltipText = new CursorTooltip( content.Load<SpriteFont>( "Copperplate12" ), content.Load<SpriteFont>( "SegoeUI10" ) );
			m_guiSystem.RootControl.AddControl( m_tooltipText.BaseWindow );
			m_tooltipText.Hide();
			// Hero stats
			m_actorStatsLeft = new ActorStatBar( 0, 96, Actor.FactionType.Hero, content.Load<SpriteFont>( "SegoeUI10" ), true );
			m_guiSystem.RootControl.AddControl( m_actorStatsLeft.BaseWindow );
			m_actorStatsLeft.OnActorClick += new ActorStatBar.ActorClickHandler( ShowActor );
			// Monster stats
			m_actorStatsRight = new ActorStatBar( graphicsDevice.Viewport.Width - 96, 96, Actor.FactionType.Monster, content.Load<SpriteFont>( "SegoeUI10" ), false );
			m_guiSystem.RootControl.AddControl( m_actorStatsRight.BaseWindow );
			m_actorStatsRight.OnActorClick += new ActorStatBar.ActorClickHandler( ShowActor );
			m_actorViewer = new ActorViewer( content.Load<SpriteFont>( "SegoeUI10" ), guiTiles.getTile( "SmallButton" ) );
			m_guiSystem.RootControl.AddControl( m_actorViewer.BaseWindow );

			Demon demon = new Demon( "Zozzael", new Sprite( content.RootDirectory + "/", "VillainSprite.xml" ) );
			TileSet cardSet = TileSetManager.GetSingleton().LoadTileSet( "Cards", content.RootDirectory + "/", "Cards.xml" );

			m_cardPicker = new CardPicker();
			m_cardBar = new CardBar( demon );
			m_selectedCardName = new TextControl( content.Load<SpriteFont>( "Copperplate12" ), null, new Microsoft.Xna.Framework.Color() );
			m_guiSystem.RootControl.AddControl( m_selectedCardName );
			m_selectedCardName.Position = new Vector2( 160, 512 );
			m_selectedCardText = new TextControl( content.Load<SpriteFont>( "SegoeUI10" ), null, new Microsoft.Xna.Framework.Color() );
			m_selectedCardText.Position = new Vector2( 160, 528 );
			m_guiSystem.RootControl.AddControl( m_selectedCardText );

			// Create the map and create the entities that belong on the map.
			m_mapManager.Player = demon.Entity;
			// The villain is placed at the "Villain" spawn before the room is built, so the room
			// sees the demon already on the map.
			m_mapManager.SetCurrentMap( "DungeonEntrance.tmx", "Villain" );
			// The factory caches rooms by map, so returning to a map reuses its room with that
			// room's own actors.
			m_dungeonRoom = m_dungeonRoomFactory.CreateRoom( m_mapManager.CurrentMap, demon, m_combatantFactory.CreateActor( "Blake" ) );
			m_actorStatsLeft.ActorManager = m_dungeonRoom.ActorManager;
			m_actorStatsRight.ActorManager = m_dungeonRoom.ActorManager;
			// The hero is placed only after the room exists, because the room constructor adds the
			// hero to its actor manager.
			m_mapManager.SetEntityOnMap( m_dungeonRoom.Hero.Entity, m_mapManager.CurrentMap, "Hero" );
			m_mapManager.OnTMXEvent += new TileMap.TileEventHandler( DoTMXEvent );
			m_mapManager.OnTransitionEvent += new TileMap.TileEventHandler( DoTransitionEvent );

			// Setupd background music.
			m_peacefulMusic = content.Load<Song>( "bu-the-fishs-wing" );
			m_battleMusic = content.Load<Song>( "bu-puppies-and-branches" );
			// Repeat is set once; every later Play call in Update loops the chosen song.
			MediaPlayer.IsRepeating = true;
			MediaPlayer.Play( m_peacefulMusic );
			m_playingCombatMusic = false;

			// Setup sounds used in the game
			m_stairsSound = content.Load<SoundEffect>( "Step" );

			// Dialog up at the start of the game
			m_conversationWindow = new ConversationWindow( content.Load<SpriteFont>( "SegoeUI10" ), guiTiles.getTile( "SmallButton" ) );
			m_guiSystem.RootControl.AddControl( m_conversationWindow.BaseWindow );
			// Rooms without an opening conversation leave this null, and input then goes straight
			// to the map.
			if ( m_dungeonRoom.Conversation != null )
				m_conversationWindow.Show( m_dungeonRoom.Conversation );

			// Particles
			List<ITile> baseTiles = new List<ITile>();
			baseTiles.Add( TileSetManager.GetSingleton().GetTileSet( "Particles" ).getTile( "Claw" ) );
			// A single white claw particle moving down at 120 pixels per second for about a
			// quarter second, with no spread.
			m_testParticles = new ParticleEmitter( baseTiles, new Vector2( 448, 448 ), m_graphics );
			m_testParticles.StartColor = Microsoft.Xna.Framework.Color.White;
			m_testParticles.StartColorVariation = new Microsoft.Xna.Framework.Color( 5, 5, 5, 0 );
			m_testParticles.EndColor = Microsoft.Xna.Framework.Color.White;
			m_testParticles.TTLAverage = 0.25f;
			m_testParticles.DirectionAverage = new Vector2( 0, 1 );
			m_testParticles.DirectionAngleVariance = 0;
			m_testParticles.SpeedAverage = 120;
			m_testParticles.SpeedVariance = 0;
			m_testParticles.AngleAverage = 0;
			m_testParticles.AngleVariance = 0;
			m_testParticles.AngularVelocityAverage = 0;
			m_testParticles.AngularVelocityVariance = 0;
			m_testParticles.SizeVariance = 0;
			m_testParticles.SizeChangeAverage = 0;
			m_testParticles.EmitterRate = 1;
			m_testParticles.MaxParticles = 1;
			m_testParticles.InitialParticles = 1;

			// Save the ending cutscenes
			this.CreateEndingConversations();
		}

		/// <summary>
		/// Clicking a stat bar entry either plays the selected monster card on that actor or, when
		/// no card applies, opens the actor viewer.
		/// </summary>
		void ShowActor(Actor actor)
		{
			bool appliedCard = false;
			// Apply the card if required
			if ( m_selectedCard != null && m_selectedCard.Target == Card.TargetType.TargetMonster && actor != null && actor != m_dungeonRoom.Villain)
			{
				(m_selectedCard as AffectMonsterCard).AffectMonster(actor);
				appliedCard = true;
				(m_dungeonRoom.Villain as Demon).RemoveCard(m_selectedCard);
				DeselectCard();
			}

			if ( !appliedCard )
				m_actorViewer.Show(actor);
		}

		/// <summary>
		/// Process the game state, this is once per cycle.  DeltaTime
		/// is the amount of time in seconds that is elapsed between
		/// this update and the last one.
		/// </summary>
		/// <param name="gameTime" />
		public override void Update( GameTime gameTime )
		{
			float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
			m_guiSystem.Update(time);
			m_tooltipText.Update(time);
			// Update the map manager to animate tiles.
			m_mapManager.TileSetManager.update( time );
			m_dungeonRoom.Update(time, m_graphics.Viewport);

			// The flag makes sure Play is called only when combat starts or ends, not every frame,
			// so the song is not restarted.
			if ( m_dungeonRoom.IsInCombat && !m_playingCombatMusic )
			{
				m_currentSong = m_battleMusic;
				MediaPlayer.Play( m_battleMusic );
				m_playingCombatMusic = true;
			}
			else if ( !m_dungeonRoom.IsInCombat && m_playingCombatMusic )
			{
				m_currentSong = m_peacefulMusic;
				MediaPlayer.Play( m_peacefulMusic );
				m_playingCombatMusic = false;
			}

			m_testParticles.Update(time);

			// Once an ending is chosen this block is skipped, so the ending conversation is set
			// and shown only once.
			if ( !m_isInEndingScene )
			{
				if ( m_dungeonRoom.Hero.IsDead )
				{
					m_isInEndingScene = true;
					// A hero still on the Hero faction when he dies gives the bad ending; if
					// factions were swapped, the demon took the orb.
					if ( m_dungeonRoom.Hero.Faction == Actor.FactionType.Hero )
						m_dungeonRoom.Conversation = m_blakeDiesWithoutOrb;
					else
						m_dungeonRoom.Conversation = m_demonKillsBlakeForOrb;
				}
				else if ( m_dungeonRoom.Hero.Faction != Actor.FactionType.Hero && !m_dungeonRoom.ActorManager.IsEligableForCombat() )
				{
					m_isInEndingScene = true;
					m_dungeonRoom.Conversation = m_blakeWins;
				}

				if ( m_isInEndingScene )
					m_conversationWindow.Show( m_dungeonRoom.Conversation );
			}

			// The card bar is hidden while any dialogue window is open.
			m_cardBar.Visible = !m_conversationWindow.BaseWindow.Visible;
		}

		/// <summary>
		/// Left click selects a card from the bar, or else passes the click to the room together
		/// with the selected card, if any.
		/// </summary>
		private void OnMouseClickMap( Microsoft.Xna.Framework.Input.MouseState mouseState )
		{
			// Map input is blocked while a conversation is running.
			if ( m_dungeonRoom.Conversation != null && !m_dungeonRoom.Conversation.IsEnded )
				return;
			Vector2 pos = new Vector2( mouseState.X, mouseState.Y );
			Card selectedCard = m_cardBar.CheckSelected( pos );
			if ( selectedCard == null )
			{
				// The room returns true when a card was applied or a normal move happened; with no
				// card selected, removing and deselecting have nothing to do.
				bool usedCard = m_dungeonRoom.OnMouseClickMap( mouseState, m_selectedCard );
				if ( usedCard )
				{
					(m_dungeonRoom.Villain as Demon).RemoveCard(m_selectedCard);
					DeselectCard();
				}
			}
			else
			{
				m_selectedCard = selectedCard;
				m_cardBar.MarkSelected( m_selectedCard );
				m_selectedCardName.Text = m_selectedCard.Text;
				m_selectedCardText.Text = "(Click a target to apply)";
				// The glowing cursor shows that a card is waiting for a target.
				m_guiSystem.DefaultCursor = TileSetManager.GetSingleton().GetTileSet( "UIElements" ).getTile( "GlowArrow" );
			}
		}

		private void DeselectCard()
		{
			m_selectedCard = null;
			m_selectedCardName.Text = "";
			m_selectedCardText.Text = "";
			m_cardBar.DeselectCard();
			m_guiSystem.DefaultCursor = TileSetManager.GetSingleton().GetTileSet( "UIElements" ).getTile( "Arrow" );
		}

		private void OnMouseRightClick( Microsoft.Xna.Framework.Input.MouseState mouseState )
		{
			// Right click always cancels the selected card.
			DeselectCard();
		}

		private void OnMouseHoverMap( Microsoft.Xna.Framework.Input.MouseState mouseState )
		{
			if ( m_dungeonRoom.Conversation != null && !m_dungeonRoom.Conversation.IsEnded )
				return;
			Vector2 pos = new Vector2( mouseState.X, mouseState.Y );
			Card card = m_cardBar.CheckHilight(pos);
			if ( card == null )
			{
				TilePoint point = m_mapManager.CurrentMap.getSquareUnderScreenPoint( pos );
				TileMap.TileInfo info = m_mapManager.CurrentMap.GetTileInfo( point.X, point.Y );
				// A tile can have "Hover" without "HoverTitle", which shows an empty title.
				if ( info != null && info.tag != null && info.tag.Data.ContainsKey( "Hover" ) )
				{
					string text = info.tag.Data["Hover"];
					string title = info.tag.Data.ContainsKey( "HoverTitle" ) ? info.tag.Data["HoverTitle"] : "";
					m_tooltipText.Show( pos, title, text );
				}
				if ( m_selectedCard != null )
				{
					m_selectedCardName.Text = m_selectedCard.Text;
					m_selectedCardText.Text = "(Click a target to apply)";
				}
			}
			else if ( m_selectedCard != card )
			{
				m_selectedCardName.Text = card.Text;
				m_selectedCardText.Text = "";
			}
		}

		public void DoTMXEvent( TileMap.TileInfo sender, EventArgs tileEventArgs )
		{
			m_dungeonRoom.DoTMXEvent( sender, tileEventArgs );
		}

		/// <summary>
		/// Transition tiles carry a "Location" name for the villain; the hero's spawn uses the same
		/// name with "Villain" replaced by "Hero".
		/// </summary>
		public void DoTransitionEvent( TileMap.TileInfo sender, EventArgs TileEventArgs )
		{
			string currentLocation = sender.tag.Data["Location"];
			string newLocation = currentLocation.Replace( "Villain", "Hero" );
			m_mapManager.SetEntityOnMap( m_dungeonRoom.Hero.Entity, m_mapManager.CurrentMap, newLocation );
			m_stairsSound.Play();

			IDungeonRoom oldRoom = m_dungeonRoom;
			// The villain and hero actors move on to the new room; the stat bars have to be
			// pointed at its actor manager.
			m_dungeonRoom = m_dungeonRoomFactory.CreateRoom( m_mapManager.CurrentMap, oldRoom.Villain, oldRoom.Hero );
			m_actorStatsLeft.ActorManager = m_dungeonRoom.ActorManager;
			m_actorStatsRight.ActorManager = m_dungeonRoom.ActorManager;
			if ( m_dungeonRoom.Conversation != null )
				m_conversationWindow.Show( m_dungeonRoom.Conversation );
		}

		/// <summary>
		/// This function is called when the a call to Update() returns true,
		/// indicating that this state wants to shutdown and have a new
		/// state go into place.
		/// </summary>
		/// <returns>An instance of the IGameState object
		/// that wants to be loaded next.
		/// </returns>
		public override IGameState GetNextState()
		{
			// Both branches return null, so this state never hands over to another.
			if ( m_changeState )
			{
				return null;
			}
			return null;
		}

		/// <summary>
		/// The opposite of Initalize(), this function is called to free
		/// resources that this state is using so that the new game state
		/// has some more memory to work with if it needs it.
		/// </summary>
		public override void UnloadContent()
		{
			// For now we don't have to do anything to unload content.
		}

		/// <summary>
		/// Draw() is called following a call to Update() where the current
		/// state has requested that something be drawn to the screen.  Depending
		/// on how the StateManager handles drawing, the Update() may not
		/// always result in a draw call.
		/// </summary>
		public override void Draw( GameTime gameTime )
		{
			// The map, particles and card bar share one sprite batch; the GUI draws after it so it
			// stays on top.
			spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend );
			m_mapManager.CurrentMap.Draw( spriteBatch );
			m_testParticles.Draw( spriteBatch, new Vector2( m_mapManager.CurrentMap.DrawOffset.X, m_mapManager.CurrentMap.DrawOffset.Y ) );
			m_cardBar.Draw( spriteBatch );
			spriteBatch.End();
			m_guiSystem.Draw();
		}

		void CreateEndingConversations()
		{
			// First ending -- Hero is dead
			m_blakeDiesWithoutOrb = new Conversation( true );
			m_blakeDiesWithoutOrb.AddLine( this.m_dungeonRoom.Villain, "All that work for nothing. Guess I'm destined to always \nbe stepped on by demon kind." );
			m_blakeDiesWithoutOrb.AddLine( null, "And the world continued on as it always did, with the \nchaos of the orb still looming. \n (Game Over)" );

			// Second ending -- Orb is taken
			m_blakeWins = new Conversation( true );
			m_blakeWins.AddLine( this.m_dungeonRoom.Hero, "Evil will never triumph over good. Now leave before I decide \nto kill you too. I need to get back to town with this orb." );
			m_blakeWins.AddLine( this.m_dungeonRoom.Villain, "I'll give you one last chance to give me the orb." );
			m_blakeWins.AddLine( this.m_dungeonRoom.Hero, "Ha, with what army? I'm out of here." );
			m_blakeWins.AddLine( null, "The world rejoiced when Blake the simple farm boy returned to \ntown with the orb." );
			m_blakeWins.AddLine( null, "To this day, the bards recall the story of when he  \nZozzael the evil demon to win the day. \n (Game Over)" );

			// Third ending -- Demon kills hero then gets hit by orb and becomes hero
			m_demonKillsBlakeForOrb = new Conversation( true );
			m_demonKillsBlakeForOrb.AddLine( this.m_dungeonRoom.Villain, "Alright! Now that that moron is dead I can use this thing to become \nking of the demons." );
			m_demonKillsBlakeForOrb.AddLine( this.m_dungeonRoom.Villain, "Aaaah! What is happening? It burns. I feel... I feel stronger. Yes. Bow \nbefore me mortals and demons alike!" );
			m_demonKillsBlakeForOrb.AddLine( null, "The world was plunged into chaos as Zozzael ascended the throne of demonkind." );
			m_demonKillsBlakeForOrb.AddLine( null, "To this day, the bards recall when the earth used to be a happy green place \nas the peasants shiver and wonder when they will be the next demon's meal. \n (Game Over)" );
		}

		private SpriteBatch spriteBatch;
		private bool m_changeState;
		private GraphicsDevice m_graphics;
		private MapManager m_mapManager;
		private GUISystem m_guiSystem;
		private CursorTooltip m_tooltipText;

		TextControl m_selectedCardName;
		TextControl m_selectedCardText;

		private Song m_peacefulMusic;
		private Song m_battleMusic;
		private bool m_playingCombatMusic;
		private Song m_currentSong;

		private SoundEffect m_stairsSound;

		private ParticleEmitter m_testParticles;

		IDungeonRoom m_dungeonRoom;

		private CombatantFactory m_combatantFactory;
		private DungeonRoomFactory m_dungeonRoomFactory = new DungeonRoomFactory();

		private ActorStatBar m_actorStatsLeft;
		private ActorStatBar m_actorStatsRight;
		private EquipmentManager m_equipmentManager;
		private ActorViewer m_actorViewer;
		private ConversationWindow m_conversationWindow;

		private CardPicker m_cardPicker;
		private CardBar m_cardBar;
		private Card m_selectedCard;

		// Conversations
		private Conversation m_blakeDiesWithoutOrb;
		private Conversation m_blakeWins;
		private Conversation m_demonKillsBlakeForOrb;
		private bool m_isInEndingScene;

	}
}
