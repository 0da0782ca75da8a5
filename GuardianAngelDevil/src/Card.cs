/*
 * Defines the base for playable cards: each has a tile image, a target kind, description text and
 * a sound, and subclasses supply Copy so a picked card is handed out as a fresh instance. Cards
 * aimed at a monster add an AffectMonster step.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FensaLio;

namespace GuardianAngelDevil
{
    public abstract class Card
    {
        public enum TargetType
        {
            TargetMonster,
            TargetFloor,
        }
        public ITile Tile { get; private set; }
        public TargetType Target { get; private set; }
        public string Text { get; private set; }
        public SoundEffect SoundEffect { get; private set; }
        /// <summary>
        /// Must be set before any card is constructed, because the constructor loads the sound
        /// through it.
        /// </summary>
        public static ContentManager Content {get; set;}
        
        public Card(ITile tile, TargetType target, string text)
        {
            Tile = tile;
            Target = target;
            Text = text;
            SoundEffect = Content.Load<SoundEffect>("Squish");
        }

        public abstract Card Copy();
    }

    public abstract class AffectMonsterCard : Card
    {
        public AffectMonsterCard(ITile tile, string text)
            : base(tile, TargetType.TargetMonster, text)
        {
        }

        public abstract void AffectMonster(Actor monster);
    }
}
