/*
 * Implements the concrete monster-targeting cards: healing or raw damage, giving a named item,
 * permanently shifting a stat, and weakening an equipped item. Each applies its effect to the
 * actor passed in and then plays the card sound, and each Copy builds a new card from the same
 * tile, text and parameters.
 */
using FensaLio;

namespace GuardianAngelDevil
{
    public class HealCard : AffectMonsterCard
    {
        public int HPAmount { get; private set; }
        public HealCard(ITile tile, string text, int hpAmount)
            : base(tile, text)
        {
            HPAmount = hpAmount;
        }
        public override void AffectMonster(Actor monster)
        {
            // Positive amounts add to HP directly; zero or negative amounts go through TakeDamage
            // with the sign flipped, so -15 deals 15.
            if (HPAmount > 0) {
                monster.HP += HPAmount;
            } else {
                monster.TakeDamage(-HPAmount, false);
            }

            SoundEffect.Play();
        }

        public override Card Copy()
        {
            return new HealCard(Tile, Text, HPAmount);
        }
    }

    class GiveItemCard : AffectMonsterCard
    {
        public string ItemName { get; private set; }
        public GiveItemCard(ITile tile, string itemName)
            : base(tile, string.Format("Gives the target a {0}.", itemName))
        {
            ItemName = itemName;
        }

        public override void AffectMonster(Actor monster)
        {
            // A new item is created by name on every use, so two targets never share one item.
            monster.GiveItem(EquipmentManager.Singleton.CreateItem(ItemName));
            SoundEffect.Play();
        }

        public override Card Copy()
        {
            return new GiveItemCard(Tile, ItemName);
        }

    }

    
    public class ModifyStatCard : AffectMonsterCard
    {
        public enum StatType{
            MaxHP,
            Speed,
            Attack,
        }

        public StatType Stat { get; set; }
        public int Amount { get; set; }
        public ModifyStatCard(ITile tile, string text, StatType stat, int amount)
            : base(tile, text)
        {
            Stat = stat;
            Amount = amount;
        }

        public override void AffectMonster(Actor monster)
        {
            switch (Stat) {
                case StatType.Attack:
                    monster.BaseDamage += Amount;
                    break;
                case StatType.MaxHP:
                    monster.HPMax += Amount;
                    // Raising max HP also raises current HP by the same amount; lowering it leaves
                    // current HP unchanged.
                    if (Amount > 0) {
                        monster.HP += Amount;
                    }
                    break;
                case StatType.Speed:
                    monster.WalkSpeed += Amount;
                    // Speed is held at a minimum of 1, so a speed-1 target hit by the -1 card
                    // stays at 1.
                    if (monster.WalkSpeed < 1) {
                        monster.WalkSpeed = 1;
                    }
                    break;
            }

            SoundEffect.Play();
        }

        public override Card Copy()
        {
            return new ModifyStatCard(Tile, Text, Stat, Amount);
        }
    }

    public class BreakEquipmentCard : AffectMonsterCard
    {
        public string Slot { get; set; }

        public BreakEquipmentCard(ITile tile, string text, string slot)
            :base(tile, text)
        {
            Slot = slot;
        }

        public override void AffectMonster(Actor monster)
        {
            // Acts only when the slot holds an item; Damage and Defense each drop by 1 if positive
            // and stop at 0, so Damage 3, Defense 0 becomes Damage 2, Defense 0. The sound plays
            // even when the slot is empty.
            if (monster.Equipment.ContainsKey(Slot)) {
                Item item = monster.Equipment[Slot];
                if (item.Damage > 0) {
                    item.Damage -= 1;
                }
                if (item.Defense > 0) {
                    item.Defense -= 1;
                }
            }

            SoundEffect.Play();
        }

        public override Card Copy()
        {
            return new BreakEquipmentCard(Tile, Text, Slot);
        }
    }
}
