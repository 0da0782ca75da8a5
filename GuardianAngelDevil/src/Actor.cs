/*
 * Models one combatant: hit points capped by a maximum, damage and defense derived from equipped
 * items, particle emitters for hits and attacks, and a simple chase-and-attack routine run once
 * per turn. HP changes flow through the HP and HPMax setters, which run CheckDeath and raise
 * OnHPChanged so listeners such as stat rows can redraw. The static Content and GraphicsDevice
 * must be set before actors die, attack or build emitters. CreateEmitters, called directly or
 * through InitCombat, has to run before TakeDamage, which starts the hit emitter with no null
 * check. TakeTurn keeps its chosen target in m_lastAttacked across turns until that target dies or
 * InitCombat clears it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FensaLio;
using System;
using System.Collections.Generic;
namespace GuardianAngelDevil
{
    public class Actor
    {
        /// <summary>
        /// Besides grouping actors, the faction decides targets in TakeTurn: Monsters hunt Heroes,
        /// and every other faction hunts Monsters.
        /// </summary>
        public enum FactionType
        {
            Hero = 0,
            Monster,
            Demon,
        }

        /// <summary>
        /// Shared by all actors; CheckDeath and TakeTurn load sound effects through it, so it must
        /// be assigned before any actor dies or attacks.
        /// </summary>
        public static ContentManager Content { set; get; }
        /// <summary>
        /// Passed to every ParticleEmitter that CreateEmitters builds, so it must be set before
        /// that runs.
        /// </summary>
        public static GraphicsDevice GraphicsDevice { set; get; }
        public FactionType Faction { set; get; }
        public Entity Entity { set; get; }
        public string Name { set; get; }
        public bool IsDead { set; get; }
        public int WalkSpeed { set; get; }
        /// <summary>
        /// Raised by the HP and HPMax setters after clamping, and only when the stored value
        /// actually changed.
        /// </summary>
        public EventHandler OnHPChanged;
        
        /// <summary>
        /// HP is capped at HPMax but has no lower bound, so it can go negative. For example, with
        /// HPMax 20, setting 25 stores 20; if HP was already 20, nothing else happens. On a real
        /// change CheckDeath runs before listeners are told, so they already see IsDead updated.
        /// </summary>
        public int HP
        {
            get
            {
                return m_hp;
            }
            set
            {
                int hpOld = m_hp;
                m_hp = value;
                if (m_hp > m_hpMax)
                    m_hp = m_hpMax;
                if (hpOld != m_hp)
                {
                    CheckDeath();
                    if (OnHPChanged != null)
                    {
                        OnHPChanged(this, new EventArgs());
                    }
                }
            }
        }
        /// <summary>
        /// Lowering the maximum pulls current HP down with it; for example, HP 15 with HPMax set to
        /// 10 leaves HP 10. That reduction bypasses the HP setter and runs CheckDeath only when the
        /// new maximum is zero or less. The event fires whenever the maximum changes, even if HP
        /// stays the same.
        /// </summary>
        public int HPMax
        {
            get
            {
                return m_hpMax;
            }
            set
            {
                int hpMaxOld = m_hpMax;
                m_hpMax = value;
                if (m_hp > m_hpMax)
                    m_hp = m_hpMax;
                if (hpMaxOld != m_hpMax)
                {
                    //If we ended up with a client HP of zero or less, we died
                    if(m_hpMax <= 0)
                    {
                        CheckDeath();
                    }
                    if (OnHPChanged != null)
                    {
                        OnHPChanged(this, new EventArgs());
                    }
                }
            }
        }

        public int BaseDamage { set; get; }
        public string HitReactionParticles { set; get; }
        public string WeaponParticles { set; get; }

        //baseDamage + sum all equipped weapons
        public int Damage
        {
            get
            {
                // Recomputed on every read, so equipping or replacing items takes effect at once;
                // BaseDamage 3 with items of Damage 2 and 1 gives 6.
                int damageTotal = BaseDamage;
                foreach (Item item in Equipment.Values)
                {
                    damageTotal += item.Damage;
                }
                return damageTotal;
            }
        }

        //sum all equipped armor
        public int Defense
        {
            get
            {
                // Summed afresh on each read like Damage; with nothing equipped this is 0, so
                // TakeDamage applies the full hit.
                int defenseTotal = 0;
                foreach (Item item in Equipment.Values)
                {
                    defenseTotal += item.Defense;
                }
                return defenseTotal;
            }
        }

        /// <summary>
        /// Forgets any target kept from a previous fight and rebuilds both emitters; derived
        /// classes may override it to skip both.
        /// </summary>
        public virtual void InitCombat()
        {
            m_lastAttacked = null;

            CreateEmitters();
        }

        /// <summary>
        /// Reads HitReactionParticles and WeaponParticles to pick tiles, so both should be set
        /// before calling it. A reaction name other than the two handled leaves the tile list
        /// empty. A weapon name other than Sword or Claw leaves no weapon emitter at all. Both
        /// emitters use the offset (16, 24) and are attached to Entity.
        /// </summary>
        public void CreateEmitters()
        {
            TileSet particleSet = TileSetManager.GetSingleton().GetTileSet("Particles");

            List<ITile> reactionTiles = new List<ITile>();
            if (HitReactionParticles == "Blood")
            {
                reactionTiles.Add(particleSet.getTile("Blood1"));
                reactionTiles.Add(particleSet.getTile("Blood2"));
                reactionTiles.Add(particleSet.getTile("Blood3"));
                reactionTiles.Add(particleSet.getTile("Blood4"));
            }
            else if (HitReactionParticles == "BoneShards")
            {
                reactionTiles.Add(particleSet.getTile("Bone1"));
                reactionTiles.Add(particleSet.getTile("Bone2"));
                reactionTiles.Add(particleSet.getTile("Bone3"));
                reactionTiles.Add(particleSet.getTile("Bone4"));
            }

            // The old hit emitter is detached and released before replacing it so calling this
            // again does not leave a second emitter on the entity.
            if (m_hitReactionEmitter != null)
            {
                Entity.RemoveEmitter(m_hitReactionEmitter);
                m_hitReactionEmitter.Dispose();
            }
            //hit reaction particles emitter
            m_hitReactionEmitter = new ParticleEmitter(reactionTiles, new Vector2(16, 24), GraphicsDevice);
            // Set up as one burst of 20 initial particles with a cap of 20 and EmitterRate 0,
            // launched at about 64 speed with a 0.5 lifetime; TakeDamage replays it through Start.
            m_hitReactionEmitter.StartColor = Color.White;
            m_hitReactionEmitter.StartColorVariation = new Color(5, 5, 5);
            m_hitReactionEmitter.TTLAverage = 0.5f;
            m_hitReactionEmitter.SpeedAverage = 64;
            m_hitReactionEmitter.SpeedVariance = 5;
            m_hitReactionEmitter.AngularVelocityAverage = 0;
            m_hitReactionEmitter.AngularVelocityVariance = 0;
            m_hitReactionEmitter.SizeAverage = 2;
            m_hitReactionEmitter.SizeVariance = 0.01f;
            m_hitReactionEmitter.SizeChangeAverage = 0;
            m_hitReactionEmitter.EmitterRate = 0;
            m_hitReactionEmitter.MaxParticles = 20;
            m_hitReactionEmitter.InitialParticles = 20;
            //gravity affector
            m_hitReactionEmitter.AddAffector(new GravityParticleAffector(new Vector2(0, 1), 100));
            //collider
            m_hitReactionEmitter.AddCollider(new PlanarParticleCollider(
                -24, PlanarParticleCollider.PlaneType.Y, PlanarParticleCollider.ComparisonType.Lesser));
            Entity.AttachEmitter(m_hitReactionEmitter);

            // As with the hit emitter, an earlier weapon emitter is detached and released before a
            // new one is attached.
            if (m_weaponAttackEmitter != null)
            {
                Entity.RemoveEmitter(m_weaponAttackEmitter);
                m_weaponAttackEmitter.Dispose();
                m_weaponAttackEmitter = null;
            }
            // For any other value the weapon emitter stays null, which TakeTurn checks before
            // starting it.
            if (WeaponParticles == "Sword")
            {
                //weapon attack particles emitter (sword)
                m_weaponAttackEmitter = new ParticleEmitter(particleSet.getTile("Sword"), new Vector2(16, 24), GraphicsDevice);
                m_weaponAttackEmitter.StartColor = Color.White;
                m_weaponAttackEmitter.StartColorVariation = new Color(5, 5, 5, 0);
                m_weaponAttackEmitter.EndColor = Color.White;
                m_weaponAttackEmitter.TTLAverage = 0.25f;
                m_weaponAttackEmitter.SpeedAverage = 0;
                m_weaponAttackEmitter.SpeedVariance = 0;
                m_weaponAttackEmitter.AngleAverage = 0;
                m_weaponAttackEmitter.AngleVariance = 0;
                // An angular velocity of 4π over a 0.25 lifetime turns the sword through π, half a
                // turn, while speed 0 keeps it in place.
                m_weaponAttackEmitter.AngularVelocityAverage = 4 * MathHelper.Pi;
                m_weaponAttackEmitter.AngularVelocityVariance = 0;
                m_weaponAttackEmitter.SizeVariance = 0;
                m_weaponAttackEmitter.SizeChangeAverage = 0;
                m_weaponAttackEmitter.EmitterRate = 1;
                m_weaponAttackEmitter.MaxParticles = 1;
                m_weaponAttackEmitter.InitialParticles = 1;
                Entity.AttachEmitter(m_weaponAttackEmitter);
            }
            else if(WeaponParticles == "Claw")
            {
                //weapon attack particles emitter (claw)
                m_weaponAttackEmitter = new ParticleEmitter(particleSet.getTile("Claw"), new Vector2(16, 24), GraphicsDevice);
                m_weaponAttackEmitter.StartColor = Color.White;
                m_weaponAttackEmitter.StartColorVariation = new Color(5, 5, 5, 0);
                m_weaponAttackEmitter.EndColor = Color.White;
                m_weaponAttackEmitter.TTLAverage = 0.25f;
                // The claw slides straight along +Y at 120 speed without spinning; over its 0.25
                // lifetime that is 30 units.
                m_weaponAttackEmitter.DirectionAverage = new Vector2(0, 1);
                m_weaponAttackEmitter.DirectionAngleVariance = 0;
                m_weaponAttackEmitter.SpeedAverage = 120;
                m_weaponAttackEmitter.SpeedVariance = 0;
                m_weaponAttackEmitter.AngleAverage = 0;
                m_weaponAttackEmitter.AngleVariance = 0;
                m_weaponAttackEmitter.AngularVelocityAverage = 0;
                m_weaponAttackEmitter.AngularVelocityVariance = 0;
                m_weaponAttackEmitter.SizeVariance = 0;
                m_weaponAttackEmitter.SizeChangeAverage = 0;
                m_weaponAttackEmitter.EmitterRate = 1;
                m_weaponAttackEmitter.MaxParticles = 1;
                m_weaponAttackEmitter.InitialParticles = 1;
                Entity.AttachEmitter(m_weaponAttackEmitter);
            }
        }

        /// <summary>
        /// Entity.Speed 4 and WalkSpeed 2 are defaults, and CombatantFactory overwrites WalkSpeed
        /// from its blueprint. HP and HPMax both start at 0 here, so HPMax must be assigned before
        /// HP, or the HP setter clamps HP back to 0.
        /// </summary>
        public Actor(string name, FactionType faction, Sprite sprite)
        {
            Entity = new Entity(sprite);
            Entity.Speed = 4.0f;
            Faction = faction;
            IsDead = false;
            Name = name;
            WalkSpeed = 2;
        }

        /// <summary>
        /// Only delegates to the entity; turn logic lives in TakeTurn and is not driven from here.
        /// </summary>
        public void Update(float deltaTime)
        {
            Entity.Update(deltaTime);
        }

        /// <summary>
        /// Keyed by slot name from Item.Slots. GiveItem places an item in one slot only, and every
        /// value here counts toward both Damage and Defense.
        /// </summary>
        public Dictionary<string, Item> Equipment = new Dictionary<string, Item>();
        /// <summary>
        /// Receives items that GiveItem could not equip and items pushed out of a slot by
        /// EquipItem.
        /// </summary>
        private List<Item> m_inventory = new List<Item>();

        /// <summary>
        /// Equips the item into the first empty slot it lists; otherwise it replaces the first
        /// lower-scored item in its slots and passes the displaced item back through GiveItem, so
        /// it may find another slot before landing in the inventory.
        /// </summary>
        public void GiveItem(Item item)
        {
            //if possible use
            bool foundSlot = false;
            // An item whose Slots is null can never be equipped and goes straight to the
            // inventory.
            if (item.Slots != null)
            {
                foreach (var slot in item.Slots)
                {
                    //use this empty slot
                    if (!Equipment.ContainsKey(slot))
                    {
                        Equipment[slot] = item;
                        foundSlot = true;
                        break;
                    }
                    //use a better score slot
                    Item equippedItem = Equipment[slot];
                    // The comparison is strictly lower, so an equal score never displaces. Slots
                    // are tried in listed order. With LeftHand and RightHand holding scores 3 and
                    // 5, a score-4 item replaces the 3 in LeftHand. The 3 then re-enters GiveItem,
                    // finds 4 and 5 not lower, and goes to the inventory.
                    if (equippedItem.Score < item.Score)
                    {
                        Equipment[slot] = item;
                        //put it in my inventory
                        GiveItem(equippedItem);
                        foundSlot = true;
                        break;
                    }
                }
            }
            if (!foundSlot)
            {
                //put it in my inventory
                m_inventory.Add(item);
            }
        }

        /// <summary>
        /// Unlike GiveItem, this ignores Score and the item's own Slots list. It always takes the
        /// named slot and sends whatever was there to the inventory.
        /// </summary>
        public void EquipItem(Item item, string slot)
        {
            Item oldItem = null;
            //remove the old, put it in my inventory
            if (Equipment.ContainsKey(slot))
                oldItem = Equipment[slot];
            //set
            Equipment[slot] = item;
            if(oldItem != null)
                m_inventory.Add(oldItem);
        }

        /// <summary>
        /// Armor is subtracted first: 7 damage against Defense 3 removes 4 HP, while 3 against
        /// Defense 5 does nothing, with no HP event and no particles. Passing useArmor false
        /// applies the raw value. The HP setter then handles death and notification before the hit
        /// burst starts, even on a killing blow.
        /// </summary>
        public void TakeDamage(int damage, bool useArmor = true)
        {
            if(useArmor)
                damage -= Defense;
            if (damage <= 0)
                return;

            HP = m_hp - damage;

            m_hitReactionEmitter.Start(0.5f);
        }

        /// <summary>
        /// Runs from the setters on HP changes. Once HP is zero or below, it marks the actor dead,
        /// plays the Die sound, switches the sprite to its Dead animation and clears
        /// BlocksMovement.
        /// </summary>
        private void CheckDeath()
        {
            if (HP <= 0)
            {
                IsDead = true;
                Content.Load<SoundEffect>("Die").Play();
                Entity.Sprite.changeAnimation("Dead");
                Entity.BlocksMovement = false;
            }
        }

        /// <summary>
        /// Each turn the actor either attacks its target, if the target is close enough, or moves
        /// toward it. A new target is chosen only when there is none or the old one has died.
        /// </summary>
        public virtual void TakeTurn(ActorManager actorManager)
        {
            if (m_lastAttacked != null && m_lastAttacked.IsDead)
            {
                m_lastAttacked = null;
            }

            List<TilePoint> path = null;

            if (m_lastAttacked == null || m_lastAttacked.IsDead)
            {
                //get reachable enemies
                List<Actor> enemies = actorManager.GetListOfFaction(Faction == FactionType.Monster ? FactionType.Hero : FactionType.Monster);
                // Picks the nearest enemy by squared world distance, which orders the same as true
                // distance without a square root. A target more than 2 tiles away is kept only if
                // CanPathNextTo finds a path. Otherwise it is dropped from the candidates and the
                // next nearest is tried, until one is kept or the list is empty.
                for (; enemies.Count > 0 && m_lastAttacked == null; )
                {
                    //lowest distance
                    float lowestDistance = 9999999;
                    foreach (var i in enemies)
                    {
                        float distanceSquared = (Entity.WorldLocation - i.Entity.WorldLocation).LengthSquared();
                        if (distanceSquared < lowestDistance)
                        {
                            m_lastAttacked = i;
                            lowestDistance = distanceSquared;
                        }
                    }

                    //distance check between locked-on entity and bad guy, if close, attack
                    Vector2 distanceBetween = new Vector2((Entity.TileLocation.X - m_lastAttacked.Entity.TileLocation.X), (Entity.TileLocation.Y - m_lastAttacked.Entity.TileLocation.Y));
                    // Tile distance is Euclidean: two tiles in a straight line give exactly 2 and
                    // skip the path check, while an offset of (2, 1) gives about 2.24 and needs a
                    // path.
                    if (distanceBetween.Length() > 2)
                    {
                        //or if no path to him, remove him and repeat
                        bool canPath = Entity.CanPathNextTo(m_lastAttacked.Entity.TileLocation, out path, WalkSpeed);
                        if (!canPath)
                        {
                            enemies.Remove(m_lastAttacked);
                            m_lastAttacked = null;
                        }
                    }
                }
            }
            if (m_lastAttacked != null)
            {
                // Orthogonal and diagonal neighbours give lengths 1 and about 1.41, both under 2,
                // so they are attacked; a distance of exactly 2 is not.
                Vector2 distanceBetween = new Vector2((Entity.TileLocation.X - m_lastAttacked.Entity.TileLocation.X), (Entity.TileLocation.Y - m_lastAttacked.Entity.TileLocation.Y));
                //if directly diagonal, or next to
                if (distanceBetween.Length() < 2)
                {
                    //do damage, play sounds
                    m_lastAttacked.TakeDamage(Damage);
                    Content.Load<SoundEffect>("Attack").Play();
                    //attack particles; a weapon type with no particles has no emitter
                    if (m_weaponAttackEmitter != null)
                        m_weaponAttackEmitter.Start(0.25f);
                }
                else if (path != null)
                {
                    // Reuses the path that CanPathNextTo found while choosing the target this
                    // turn. A target kept from an earlier turn, or one exactly 2 tiles away, has
                    // no path and falls through to MoveNextTo instead.
                    Entity.MovePath(path);
                }
                else
                {
                    //otherwise move towards him
                    Entity.MoveNextTo(m_lastAttacked.Entity.TileLocation, WalkSpeed);
                }
            }
        }

        /// <summary>
        /// Persists between turns so the actor keeps chasing one enemy; it is cleared when that
        /// enemy dies and by InitCombat.
        /// </summary>
        private Actor m_lastAttacked;

        //particles
        ParticleEmitter m_hitReactionEmitter;
        /// <summary>
        /// Null when WeaponParticles names no handled weapon, whereas the hit emitter always exists
        /// once CreateEmitters has run.
        /// </summary>
        ParticleEmitter m_weaponAttackEmitter;

        //stats
        private int m_hp;
        /// <summary>
        /// Backing values for HP and HPMax; both start at 0.
        /// </summary>
        private int m_hpMax;
    }
}
