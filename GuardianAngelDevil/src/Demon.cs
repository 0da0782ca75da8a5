/*
 * A Demon-faction actor that takes no turns and skips combat setup, holding a list of cards
 * instead. GiveCard and RemoveCard raise OnCardsChanged so watchers can refresh.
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
    public class Demon : Actor
    {
        public EventHandler OnCardsChanged;

        public List<Card> Cards { get; private set; }

        public Demon(string name, Sprite sprite)
            : base(name, FactionType.Demon, sprite)
        {
            Cards = new List<Card>();
        }

        public override void TakeTurn(ActorManager actorManager)
        {
            //no ai right now.
        }

        /// <summary>
        /// Because this skips CreateEmitters, a demon has no hit emitter unless CreateEmitters is
        /// called some other way, and TakeDamage depends on that emitter.
        /// </summary>
        public override void InitCombat()
        {
            //don't do the combat thing
        }

        public void GiveCard(Card card)
        {
            Cards.Add(card);
            if (OnCardsChanged != null)
                OnCardsChanged(this, new EventArgs());
        }

        /// <summary>
        /// The event fires even when the card was not in the list.
        /// </summary>
        public void RemoveCard(Card card)
        {
            Cards.Remove(card);
            if (OnCardsChanged != null)
                OnCardsChanged(this, new EventArgs());
        }
    }
}
