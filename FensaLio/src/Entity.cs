/*
 * Moves a sprite-backed object across a TileMap along A* paths, keeping its pixel position, its
 * tile position and its entry in the map's per-tile entity lists in step. MoveTo, MoveNextTo and
 * MovePath store a path whose last element is the next tile to reach, because AStar builds paths
 * from the goal back to the start. Update walks toward that element each frame, pops it on
 * arrival, fires the current tile's TileEvent and picks a walk animation from the travel
 * direction. Map must be set before WorldLocation, since that setter reads the map without a null
 * check. Draw and UpdateCamera turn world positions into screen space through the map's
 * DrawOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// The Entities list of m_curTile holds this entity while it is registered; the WorldLocation,
    /// TileLocation and Map setters keep that registration in step.
    /// </summary>
    public class Entity : Observable
    {

        /// <summary>
        /// Pending steps with the goal first and the next step last; null or empty means nothing is
        /// left to walk.
        /// </summary>
        private List<TilePoint> m_path;
        private TileMap m_map;

        /// <summary>
        /// These public fields bypass the setters, so writing m_worldLocation or m_tileLocation
        /// directly leaves the other coordinate and the tile lists out of sync.
        /// </summary>
        public Vector2 m_worldLocation;
        public TilePoint m_tileLocation;
        public Sprite Sprite { get; protected set; }
        public Vector2 Target;
        public Direction Facing { get; set; }
        /// <summary>
        /// Tiles per second, measured in TileHeight pixels, because Update multiplies it by
        /// deltaTime and the map's TileHeight.
        /// </summary>
        public float Speed;
        /// <summary>
        /// Set by the move methods and cleared by StopMoving; Update only advances the position
        /// while it is true.
        /// </summary>
        public bool Moving { get; private set; }
        public bool BlocksMovement { get; set; }

        /// <summary>
        /// Tile record whose Entities list currently contains this entity, or null after a map
        /// change until a location is set again.
        /// </summary>
        public TileMap.TileInfo m_curTile;

        public enum Direction
        {
            North,
            South,
            West,
            East,
            NorthEast,
            NorthWest,
            SouthEast,
            SouthWest,
        }

        /// <summary>
        /// Setting it re-derives the tile from the pixel position and moves the entity from the old
        /// tile's Entities list to the new one; a map must already be assigned.
        /// </summary>
        public Vector2 WorldLocation
        {
            get { return m_worldLocation; }
            set
            {
                m_worldLocation = value;
                m_tileLocation = m_map.worldToTilePosition(m_worldLocation);
                if (m_curTile != null)
                {
                    m_curTile.Entities.Remove(this);
                }

                m_curTile = m_map.GetTileInfo(m_tileLocation.X, m_tileLocation.Y);
                m_curTile.Entities.Add(this);
            }
        }
        /// <summary>
        /// Snaps the pixel position to the tile's world point and re-registers the entity; with no
        /// map, only the tile coordinate is stored.
        /// </summary>
        public TilePoint TileLocation
        {
            get { return m_tileLocation; }
            set
            {
                m_tileLocation = value;
                if (m_map != null)
                {
                    m_worldLocation = m_map.TileToWorld(m_tileLocation);

                    if (m_curTile != null)
                    {
                        m_curTile.Entities.Remove(this);
                    }
                    m_curTile = m_map.GetTileInfo(m_tileLocation.X, m_tileLocation.Y);
                    m_curTile.Entities.Add(this);

                }
            }

        }
        /// <summary>
        /// Switching to a different map drops the path and stops. Any assignment, even of the same
        /// map, unregisters the entity from its tile, so a location must be set again before it
        /// appears in the map's tile lists.
        /// </summary>
        public TileMap Map 
        { 
            get { return m_map; } 
            set
            {

                if (m_map != value)
                {
                    if (m_path != null)
                    {
                        // Clear empties the list object itself, including one handed in through
                        // MovePath, before StopMoving drops the reference.
                        m_path.Clear();
                    }

                    this.StopMoving();
                }

                m_map = value;

                if (m_curTile != null)
                {
                    m_curTile.Entities.Remove(this);
                }
                m_curTile = null;

            }
        }

        /// <summary>
        /// Emitters placed relative to this entity's blit point; they are updated and drawn
        /// together with it.
        /// </summary>
        private List<ParticleEmitter> m_attachedEmitters = new List<ParticleEmitter>();
           
        public Entity(Sprite sprite)
        {
            Sprite = sprite;
            Moving = false;
            Facing = Direction.South;
            Speed = 2.0f;
            BlocksMovement = true;            
            // Leaves the path null and plays the standing animation for the default South facing.
            this.StopMoving();
        }

        public Entity()
        {
            // With no sprite, StopMoving skips the animation, but Update, Draw, GetBlitPoint and
            // IsClicked use Sprite without a check, so it must be assigned before they run.
            Sprite = null;
            Moving = false;
            Facing = Direction.South;
            Speed = 2.0f;
            BlocksMovement = true;       
            this.StopMoving();
        }

        /// <summary>
        /// Screen position of the sprite's top left: world position plus the frame's offset, minus
        /// the map's scroll offset.
        /// </summary>
        public Vector2 GetBlitPoint()
        {
            return new Vector2() 
            { 
                X = this.WorldLocation.X + this.Sprite.Tile.Offset.X - this.Map.DrawOffset.X,
                Y = this.WorldLocation.Y + this.Sprite.Tile.Offset.Y - this.Map.DrawOffset.Y
            };
        }

        /// <summary>
        /// Hit test in two stages: a bounding rectangle check, then the alpha of the one texel
        /// under the click, so transparent parts of the frame do not count.
        /// </summary>
        public bool IsClicked(Point clickPoint)
        {
            Vector2 blitPosition = GetBlitPoint();
            Rectangle entityRect = new Rectangle((int)blitPosition.X, (int)blitPosition.Y, Sprite.Tile.Rectangle.Width, Sprite.Tile.Rectangle.Height);

            if (entityRect.Contains(clickPoint))
            {
                // Click position relative to the sprite's top left, moved into the frame's source
                // rectangle to give the texel to read.
                Point entityPoint = new Point(clickPoint.X - entityRect.X, clickPoint.Y - entityRect.Y);
                // For a blit point of (100,40), a click at (110,60) and a source rectangle at
                // (64,0), the texel read is (74,20).
                Rectangle pointRect = new Rectangle(Sprite.Tile.Rectangle.X + entityPoint.X, Sprite.Tile.Rectangle.Y + entityPoint.Y, 1, 1);
                Color[] color = new Color[1];
                Sprite.Tile.Image.GetData<Color>(0, pointRect, color, 0, 1);

                // A fully transparent texel (alpha 0) counts as a miss.
                if (color[0].A != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

        }

        public void AttachEmitter(ParticleEmitter particleEmitter)
        {
            m_attachedEmitters.Add(particleEmitter);
        }

        public void RemoveEmitter(ParticleEmitter particleEmitter)
        {
            m_attachedEmitters.Remove(particleEmitter);
        }
      
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            Vector2 pos = GetBlitPoint();
            this.Sprite.Draw(spriteBatch, pos);

            foreach (ParticleEmitter emitter in m_attachedEmitters)
            {
                // Passing the negated blit point makes each emitter draw at its EmitterPosition
                // plus the blit point, so emitter positions are relative to the sprite's top left.
                emitter.Draw(spriteBatch, -pos);
            }

        }


        /// <summary>
        /// Centres the map scroll on the entity, then clamps it to the map's allowed offset range
        /// on each axis.
        /// </summary>
        public void UpdateCamera(int screenWidth, int screenHeight)
        {
            // For WorldLocation.X 100 on a screen 800 wide this gives -300, which the checks below
            // raise to MinOffset.X when that is larger.
            int xOffset = (int)( WorldLocation.X - (screenWidth / 2.0));
                

            if (xOffset < m_map.MinOffset.X)
            {
                xOffset = m_map.MinOffset.X;
            }
            if (xOffset > m_map.MaxOffset.X)
            {
                xOffset = m_map.MaxOffset.X;
            }

            int yOffset = (int)(WorldLocation.Y - (screenHeight / 2.0));

            if (yOffset < m_map.MinOffset.Y)
            {
                yOffset = m_map.MinOffset.Y;
            }
            if (yOffset > m_map.MaxOffset.Y)
            {
                yOffset = m_map.MaxOffset.Y;
            }

            m_map.DrawOffset = new Point(xOffset, yOffset);

        }

        /// <summary>
        /// Begins movement towards the given tile position
        /// </summary>
        /// <param name="position"></param>
        public void MoveTo(TilePoint position, int maxPathDistance = -1)
        {
            // If there is a path already, use the end point of the previous
            // path as our starting item,
            if (m_path != null && m_path.Count > 0)
            {
                // The last element is the next step, so the new search starts from the tile the
                // entity is already heading to.
                TilePoint nextStep = m_path[m_path.Count - 1];
                // Starting from the tile already being entered keeps the current step; that tile
                // becomes the last element of the new path.
                AStar.GetSingleton().GetPath(this.Map, nextStep.X, nextStep.Y, position.X, position.Y, out m_path, false);

                //If our point is no longer reachable, continue at the old one

                if (m_path == null)
                {
                    // GetPath returns null only when the map's CanWalk check rejects the move, so
                    // the entity still finishes the step it was on.
                    m_path = new List<TilePoint>();
                    m_path.Add(nextStep);
                }
            }
            else
            {
                // A fresh path starts at the current tile, which PrunePath drops when the entity
                // sits exactly on that tile's world point.
                AStar.GetSingleton().GetPath(this.Map, this.TileLocation.X, this.TileLocation.Y, position.X, position.Y, out m_path, false);
            }

            PrunePath(m_path, maxPathDistance);

            // An entity already moving keeps Moving set; an empty path from a failed search leaves
            // a stopped entity stopped.
            if (!Moving && m_path != null && m_path.Count > 0)
            {
                this.Moving = true;
            }
        }

        /// <summary>
        /// Drops the start tile when the entity already stands exactly on its world point, then
        /// trims from the goal end while more than maxPathDistance steps remain. For six tiles with
        /// the start removed and a limit of 3, the two tiles nearest the goal go, leaving the next
        /// three steps.
        /// </summary>
        private void PrunePath(List<TilePoint> path, int maxPathDistance)
        {
            if (path == null || path.Count == 0)
            {
                return;
            }

            TilePoint start = path[path.Count - 1];
            Vector2 startWorld = this.Map.TileToWorld(start);
            if (startWorld == this.WorldLocation)
             {
                 path.RemoveAt(path.Count - 1);
             }

            // Zero or a negative limit, such as the default -1, keeps the whole path.
            if (maxPathDistance > 0)
            {
                while (path.Count > maxPathDistance)
                {
                    path.RemoveAt(0);
                }
            }

        }
    
        public void MoveNextTo(TilePoint position, int maxPathDistance = -1)
        {
            // Passing m_path as the out argument makes path and m_path the same storage, so m_path
            // is replaced by the result even when this returns false; CanPathNextTo reads the old
            // m_path before GetPath assigns it.
            bool success = this.CanPathNextTo(position, out m_path, maxPathDistance);

            if (success)
            {
                this.Moving = true;
            }

        }

        /// <summary>
        /// Searches with getAdjacentPath set, so the search skips the CanWalk check and stops at
        /// the first tile within one step of the target on both axes, the target included. Returns
        /// true only when not already moving and a non-empty path remains after pruning.
        /// </summary>
        public bool CanPathNextTo(TilePoint position, out List<TilePoint> path, int maxPathDistance = -1)
        {
            if (m_path != null && m_path.Count > 0)
            {
                TilePoint nextStep = m_path[m_path.Count - 1];
                AStar.GetSingleton().GetPath(this.Map, nextStep.X, nextStep.Y, position.X, position.Y, out path, true);
            }
            else
            {
                AStar.GetSingleton().GetPath(this.Map, this.TileLocation.X, this.TileLocation.Y, position.X, position.Y, out path, true);
            }

            PrunePath(path, maxPathDistance);

            // If the start is already adjacent, the path is just the start tile, which pruning
            // usually removes, so the result is false.
            if (!Moving && path != null && path.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Uses the list as given, with the last element as the next tile; the list is stored by
        /// reference and Update removes from it.
        /// </summary>
        public void MovePath(List<TilePoint> path)
        {
            m_path = path;
            this.Moving = true;
        }

        /// <summary>
        /// Called every frame to update this character.
        /// </summary>
        /// <param name="deltaTime"></param>
        public virtual void Update(float deltaTime)
        {
           
            // The last element is the next tile to reach.
            if (m_path != null && m_path.Count > 0)
            {
                TilePoint nextTile = m_path[m_path.Count - 1];
                Vector2 worldTarget = m_map.TileToWorld(nextTile);

                Vector2 travel = new Vector2(worldTarget.X - WorldLocation.X, worldTarget.Y - WorldLocation.Y);

                float dist = (float)Math.Sqrt(travel.X * travel.X + travel.Y * travel.Y);

                // Already on the target point: drop it and head for the next one on the following
                // frame.
                if (dist == 0)
                {
                    m_path.RemoveAt(m_path.Count - 1);                                            
                }
                else
                {
                    travel.X = travel.X / dist;
                    travel.Y = travel.Y / dist;
                    // Converts speed to pixels: Speed 2, TileHeight 32 and deltaTime 0.016 give
                    // about 1.02 pixels this frame.
                    float moveDist = deltaTime * Speed;
                    moveDist *= m_map.TileHeight;

                    // An overshoot is clamped so the entity lands exactly on the tile point, and
                    // that step is popped. The event is read from TileLocation before this frame's
                    // move is applied below.
                    if (moveDist > dist)
                    {
                        moveDist = dist;
                        m_path.RemoveAt(m_path.Count - 1);
                        TilePoint p = TileLocation;

                        TileMap.TileInfo info = Map.GetTileInfo(p.X, p.Y);
                        if (info.TileEvent != null)
                        {
                            info.TileEvent.Invoke(info, new TileMap.TileEventArgs(0, 0, this));
                        }
                    }

                    // Position changes only while Moving is true; the new value goes through the
                    // WorldLocation setter, so the tile registration follows.
                    if (moveDist >= 0.0f && this.Moving)
                    {
                        WorldLocation = new Vector2() { X = WorldLocation.X + (travel.X * moveDist), Y = WorldLocation.Y + (travel.Y * moveDist) };                        

                        // The signs of the unit travel vector pick one of eight walk animations
                        // and the matching Facing; a zero component selects a straight direction.
                        if (travel.Y < 0)
                        {
                            if (travel.X < 0)
                            {
                                Sprite.changeAnimation("WalkNorthWest");
                                Facing = Direction.NorthWest;
                            }
                            else if (travel.X > 0)
                            {
                                Sprite.changeAnimation("WalkNorthEast");
                                Facing = Direction.NorthEast;
                            }
                            else
                            {
                                Sprite.changeAnimation("WalkNorth");
                                Facing = Direction.North;
                            }
                        }
                        else if (travel.Y > 0)
                        {
                            if (travel.X < 0)
                            {
                                Sprite.changeAnimation("WalkSouthWest");
                                Facing = Direction.SouthWest;
                            }
                            else if (travel.X > 0)
                            {
                                Sprite.changeAnimation("WalkSouthEast");
                                Facing = Direction.SouthEast;
                            }
                            else
                            {
                                Sprite.changeAnimation("WalkSouth");
                                Facing = Direction.South;
                            }
                        }
                        else
                        {
                            // travel.Y is zero here, and travel.X cannot also be zero because dist
                            // was non-zero.
                            if (travel.X < 0)
                            {
                                Sprite.changeAnimation("WalkWest");
                                Facing = Direction.West;
                            }
                            else if (travel.X > 0)
                            {
                                Sprite.changeAnimation("WalkEast");
                                Facing = Direction.East;
                            }
                        }
                    }
                }
            }
            else if (Moving)
            {
                // Path used up: switch to the standing animation for the last facing.
                StopMoving();
            }
            
            // The sprite and the attached emitters advance every frame, moving or not.
            this.Sprite.update(deltaTime);

            foreach (ParticleEmitter emitter in m_attachedEmitters)
            {
                emitter.Update(deltaTime);
            }
        }

        public void PlayAnimation(string animation)
        {
            this.Sprite.changeAnimation(animation);
        }

        /// <summary>
        /// Resets movement and shows the standing pose for Facing; it skips the animation when
        /// there is no sprite, as in the parameterless constructor.
        /// </summary>
        public void StopMoving()
        {
            Moving = false;
            m_path = null;

            if (Sprite != null)
            {
                switch (Facing)
            {

                case Direction.North:
                        Sprite.changeAnimation("StandNorth");
                    break;
                case Direction.South:
                        Sprite.changeAnimation("StandSouth");
                    break;
                case Direction.West:
                        Sprite.changeAnimation("StandWest");
                    break;
                case Direction.East:
                        Sprite.changeAnimation("StandEast");
                    break;
                    case Direction.NorthEast:
                        Sprite.changeAnimation("StandNorthEast");
                        break;
                    case Direction.SouthWest:
                        Sprite.changeAnimation("StandSouthWest");
                        break;
                    case Direction.NorthWest:
                        Sprite.changeAnimation("StandNorthWest");
                        break;
                    case Direction.SouthEast:
                        Sprite.changeAnimation("StandSouthEast");
                        break;
            }
        }
        }
    }
}
