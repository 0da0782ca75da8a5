/*
 * Holds a weighted table of card prototypes and draws random copies from it. The constructor
 * registers the instance as the shared picker, takes tiles from the "Cards" tile set and fills the
 * table with heal and damage cards, item cards, stat buffs and debuffs, and equipment-breaking
 * cards, each with an integer weight. PickCard chooses a card with probability proportional to its
 * weight and returns a copy, so the prototypes themselves are never handed out. Room code reaches
 * the picker through Singleton.
 */
using System;
using System.Collections.Generic;
using FensaLio;

namespace GuardianAngelDevil
{
    public class CardPicker
    {
        /// <summary>
        /// Overwritten by each new instance, so the most recently constructed picker is the one
        /// rooms draw from.
        /// </summary>
        public static CardPicker Singleton { get; private set; }
        /// <summary>
        /// Pairs a prototype card with its weight; weights are relative to the total, not
        /// percentages.
        /// </summary>
        class LotteryItem {
            public LotteryItem(Card card, int chance) {
                this.Card = card;
                this.Chance = chance;
            }
            public Card Card { get; set; }
            public int Chance { get; set; }
        }
        List<LotteryItem> m_cards = new List<LotteryItem>();
        /// <summary>
        /// Sum of all weights, kept in step by AddCard; PickCard draws against it.
        /// </summary>
        private int m_total;
        Random m_random = new Random();

        public CardPicker()
        {
            Singleton = this;
            
            TileSet tileset = TileSetManager.GetSingleton().GetTileSet("Cards");

            // Weights compare to one another: each minor heal card at 75 is drawn 7.5 times as
            // often as any single item card at 10.
            int minorBuffAndDebuffChance = 75;
            int regularBuffAndDebuffChance = 50;
            int equipmentChance = 10;
            
            AddCard(new HealCard(tileset.getTile("LightHeal"), "Heals the target for 25 points.", 25), minorBuffAndDebuffChance);
            // An amount large enough to act as a full heal.
            AddCard(new HealCard(tileset.getTile("HeavyHeal"), "Heals the target fully.", 9999999), minorBuffAndDebuffChance);
            // Negative amounts make HealCard deal damage instead of healing.
            AddCard(new HealCard(tileset.getTile("LightOoze"), "Damages the target for 15 points (Not affected by armor).", -15), regularBuffAndDebuffChance);
            AddCard(new HealCard(tileset.getTile("HeavyOoze"), "Damages the target for 30 points (Not affected by armor).", -30), regularBuffAndDebuffChance);

            AddCard(new GiveItemCard(tileset.getTile("CopperSword"), "Copper Long Sword"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("LeatherShirt"), "Leather Tunic"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("CopperShield"), "Copper Shield"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("CopperShortSword"), "Copper Short Sword"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("IronSword"), "Iron Long Sword"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("IronMail"), "Iron Chain Mail"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("IronShield"), "Iron Shield"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("SteelSword"), "Steel Long Sword"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("SteelPlate"), "Steel Plate Mail"), equipmentChance);
            AddCard(new GiveItemCard(tileset.getTile("SteelShield"), "Steel Shield"), equipmentChance);

            AddCard(new ModifyStatCard(tileset.getTile("BuffSpeed"), "Permanently increases target's movement speed by 1.",
                ModifyStatCard.StatType.Speed, 1), (int)(regularBuffAndDebuffChance * .33f));
            AddCard(new ModifyStatCard(tileset.getTile("BuffHP"), "Permanently increases target's max hit points by 5.",
                ModifyStatCard.StatType.MaxHP, 5), (int)(regularBuffAndDebuffChance * .33f));
            AddCard(new ModifyStatCard(tileset.getTile("BuffAtk"), "Permanently increases target's damage by 1.",
                ModifyStatCard.StatType.Attack, 1), (int)(regularBuffAndDebuffChance * .33f));

            AddCard(new ModifyStatCard(tileset.getTile("AfflictSpeed"), "Permanently decreases target's movement speed by 1.",
                ModifyStatCard.StatType.Speed, -1), (int)(regularBuffAndDebuffChance * .33f));
            AddCard(new ModifyStatCard(tileset.getTile("AfflictHP"), "Permanently decreases target's max hit points by 5.",
                ModifyStatCard.StatType.MaxHP, -5), (int)(regularBuffAndDebuffChance * .33f));
            AddCard(new ModifyStatCard(tileset.getTile("AfflictAtk"), "Permanently decreases target's damage by 1.",
                ModifyStatCard.StatType.Attack, -1), (int)(regularBuffAndDebuffChance * .33f));

            // Each breaking card names one equipment slot key to look up on the target.
            AddCard(new BreakEquipmentCard(tileset.getTile("BreakSword"), "Makes target's main hand sword less effective.", "Hand1"), 33);
            AddCard(new BreakEquipmentCard(tileset.getTile("BreakShieldHand"), "Makes target's offhand shield or sword less effective.", "Hand2"), 33);
            AddCard(new BreakEquipmentCard(tileset.getTile("BreakTunic"), "Makes target's body armor less effective.", "Tunic"), 33);
        }

        /// <summary>
        /// A card added with weight 0 never wins a draw, since the running sum does not move past
        /// it.
        /// </summary>
        public void AddCard(Card card, int chance) {
            m_cards.Add(new LotteryItem(card, chance));
            m_total += chance;
        }

        public Card PickCard() {
            int subtotal = 0;
            // Draws a value from 1 to m_total and walks the running sum; the first item whose
            // cumulative weight reaches it wins. With no cards the loop finds nothing and this
            // throws.
            int randomNum = m_random.Next(m_total) + 1;
            // With weights 75, 75, 50 and a draw of 150, the first subtotal 75 falls short and the
            // second reaches 150, so the second card wins.
            foreach (LotteryItem li in m_cards) {
                subtotal += li.Chance;
                if (subtotal >= randomNum) {
                    // Returns a copy so nothing done to a picked card touches the prototype in the
                    // table.
                    return li.Card.Copy();
                }
            }
            throw new InvalidOperationException("No cards to pick");
        }
    }
}
