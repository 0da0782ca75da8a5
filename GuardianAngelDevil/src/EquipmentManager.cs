/*
 * Loads item definitions from an XML file and turns them into Item instances by name. Each
 * construction replaces the static Singleton with the newest manager. CombatantFactory calls
 * CreateItem for each item a combatant lists.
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
    public class EquipmentManager
    {
        class ItemBlueprint
        {
            public string Name;
            public string Slots;
            public int Damage;
            public int Defense;
        }
        
        //singleton
        public static EquipmentManager Singleton { private set; get; }

        Dictionary<string, ItemBlueprint> m_itemBlueprints = new Dictionary<string, ItemBlueprint>();

        /// <summary>
        /// Unlike CombatantFactory, the file path is used as given. Damage and Defense are optional
        /// and default to 0, and a repeated Name makes Dictionary.Add throw.
        /// </summary>
        public EquipmentManager(string xmlFile)
        {
            Singleton = this;

            using (FileStream stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement("Item"))
                        {
                            ItemBlueprint bp = new ItemBlueprint();
                            {
                                bp.Name = reader.GetAttribute("Name");
                                bp.Slots = reader.GetAttribute("Slots");
                                //Optional stat
                                string damage = reader.GetAttribute("Damage");
                                if(!string.IsNullOrEmpty(damage))
                                    bp.Damage = int.Parse(damage);
                                string defense = reader.GetAttribute("Defense");
                                if(!String.IsNullOrEmpty(defense))
                                    bp.Defense = int.Parse(defense);
                            }
                            m_itemBlueprints.Add(bp.Name, bp);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns null for an unknown name. Slots are split on commas without trimming, so "Head,
        /// Body" yields " Body" with its leading space, which matches only an Equipment key spelled
        /// the same way. Empty or missing Slots gives null, which GiveItem sends straight to the
        /// inventory.
        /// </summary>
        public Item CreateItem(string name)
        {
            ItemBlueprint itemBlueprint = null;
            m_itemBlueprints.TryGetValue(name, out itemBlueprint);
            if (itemBlueprint != null)
            {
                Item item = new Item(itemBlueprint.Name);
                //slots
                if (!string.IsNullOrEmpty(itemBlueprint.Slots))
                    item.Slots = itemBlueprint.Slots.Split(',');
                else
                    item.Slots = null;
                item.Damage = itemBlueprint.Damage;
                item.Defense = itemBlueprint.Defense;

                return item;
            }
            return null;
        }
    }
}
