namespace GuardianAngelDevil
{
    using System;

    using Microsoft.Xna.Framework;

    using FensaLio;

    /// <summary>
    /// Room with no special script; its empty override means tile events play no sounds.
    /// </summary>
    public class GenericDungeonRoom : IDungeonRoom
    {
        /// <summary>
        /// Default constructor that does the basic setup/parsing of the datas.
        /// </summary>
        public GenericDungeonRoom( TileMap map, Actor villain, Actor hero )
            : base( map, villain, hero )
        {
        }

        public override void DoTMXEvent( TileMap.TileInfo sender, EventArgs TileEventArgs )
        {
        }
    }
}
