/*
 * Reads combatant definitions from an XML file into blueprints keyed by name, then builds fully
 * set-up Actor instances from them on request. ResourcePath must be set before construction; it is
 * used both for the definitions file and for sprite files. EquipmentManager must be set before
 * CreateActor is asked for a combatant that lists equipment. Each created actor gets its stats,
 * particle names, emitters and starting items, in that order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FensaLio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
namespace GuardianAngelDevil
{
    public class CombatantFactory
    {
        public static string ResourcePath;
        public static EquipmentManager EquipmentManager { set; get; }

        Dictionary<string, ActorBlueprint> m_combatantBlueprints = new Dictionary<string, ActorBlueprint>();

        private class ActorBlueprint
        {
            public string Name;
            public string SpriteFile;
            public Actor.FactionType Faction;
            public int WalkSpeed;
            public int HP;
            public int Damage;
            public string HitReaction;
            public string Weapon;
            public List<string> EquipmentList = new List<string>();
        }

        /// <summary>
        /// Inside each Combatant the expected order is Stats, an optional Equipment list of Item
        /// elements, HitReaction, then Weapon, the last two read through their Type attribute. A
        /// missing numeric attribute makes int.Parse throw. Faction must name a FactionType member,
        /// and a repeated Name makes Dictionary.Add throw.
        /// </summary>
        public CombatantFactory(string actorDefinitionsXML)
        {
            using (FileStream stream = new FileStream(ResourcePath + "/" + actorDefinitionsXML, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement("Combatant"))
                        {
                            ActorBlueprint bp = new ActorBlueprint();
                            bp.Name = reader.GetAttribute("Name");
                            bp.SpriteFile = reader.GetAttribute("Sprite");
                            bp.Faction = (Actor.FactionType)Enum.Parse(typeof(Actor.FactionType), reader.GetAttribute("Faction"));

                            reader.ReadToFollowing("Stats");
                            bp.WalkSpeed = int.Parse(reader.GetAttribute("WalkSpeed"));
                            bp.HP = int.Parse(reader.GetAttribute("HP"));
                            bp.Damage = int.Parse(reader.GetAttribute("Damage"));

                            //get equipment
                            reader.Read();
                            // Equipment is recognised only as the element right after Stats.
                            // Without it the reader already sits on the next element, which must
                            // then be HitReaction, since its Type is read in place.
                            // ReadToFollowing searches forward through the rest of the document,
                            // so a missing HitReaction or Weapon is taken from a later combatant.
                            if (reader.IsStartElement("Equipment"))
                            {
                                // A self-closing Equipment element has no end tag to stop at.
                                for (bool isEmpty = reader.IsEmptyElement; !isEmpty && reader.Read() && !ReaderHelper.AtEndTagFor(reader, "Equipment"); )
                                {
                                    if (reader.IsStartElement("Item"))
                                    {
                                        string itemName = reader.GetAttribute("Name");
                                        bp.EquipmentList.Add(itemName);
                                    }
                                }
                                reader.ReadToFollowing("HitReaction");
                            }

                            bp.HitReaction = reader.GetAttribute("Type");

                            reader.ReadToFollowing("Weapon");
                            bp.Weapon = reader.GetAttribute("Type");

                            m_combatantBlueprints.Add(bp.Name, bp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a name with no blueprint.
        /// </summary>
        public Actor CreateActor(string name)
        {
            ActorBlueprint actorBP = null;
            m_combatantBlueprints.TryGetValue(name, out actorBP);
            if (actorBP != null)
            {
                Actor actor = new Actor(actorBP.Name, actorBP.Faction, new Sprite(ResourcePath + "/", actorBP.SpriteFile));
                actor.WalkSpeed = actorBP.WalkSpeed;
                
                //stats
                actor.HPMax = actorBP.HP;
                // HPMax is set first because the HP setter clamps to the current maximum; had HP
                // 20 been set while the maximum was still 0, HP would stay 0.
                actor.HP = actor.HPMax;
                actor.BaseDamage = actorBP.Damage;
                actor.HitReactionParticles = actorBP.HitReaction;
                actor.WeaponParticles = actorBP.Weapon;

                // Must follow the two particle assignments above, since it reads them to choose
                // its tiles.
                actor.CreateEmitters();

                //equipment
                foreach (var equipmentName in actorBP.EquipmentList)
                {
                    // Names unknown to EquipmentManager come back null and are skipped. The rest
                    // go through GiveItem, so listing order matters when items compete for the
                    // same slots.
                    Item newItem = EquipmentManager.CreateItem(equipmentName);
                    if(newItem != null)
                        actor.GiveItem(newItem);
                }

                return actor;
            }
            return null;
        }
    }
}
