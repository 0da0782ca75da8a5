/*
 * A named piece of equipment with damage and defense values and the slot names it may occupy.
 */
namespace GuardianAngelDevil
{
    public class Item
    {
        public string Name { private set; get; } //get string for display
        public int Damage { set; get; }
        public int Defense { set; get; }
        public string[] Slots { set; get; }
        /// <summary>
        /// GiveItem compares this sum when deciding whether to replace an equipped item.
        /// </summary>
        public int Score
        {
            get
            {
                return Damage + Defense;
            }
        }
        public Item(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Stats of zero or less are left out, so a 0-damage, 2-defense item prints its name
        /// followed by Defense: 2.
        /// </summary>
        public override string ToString()
        {
            string stringObj = Name;
            if(Damage > 0)
                stringObj += " Damage: " + Damage;
            if (Defense > 0)
                stringObj += " Defense: " + Defense;
            return stringObj;
        }
    }
}
